/*
 * Models one information item whose Ativo and Ordem values are saved in
 * Application.Current.Properties under keys built from TipoInformacao, raising PropertyChanged for
 * bindings. A change to Ativo also calls Utilidades.AtualizaOrdemInformacoes and shows a toast
 * once Utilidades.TelaMontada is true.
 */
using Acr.UserDialogs;
using ZendeVik.Enum;
using ZendeVik.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZendeVik.Model
{
    public class Informacao : INotifyPropertyChanged
    {
        private bool ativo;
        private int ordem;

        public Informacao(TipoInformacaoEnum tipoInformacao, string descricao, bool ativo, int ordem,
            TipoConteudoEnum tipoConteudo, bool alertaAbaixoMeta, string indicadorWebsocket)
        {
            // TipoInformacao must be set before Ativo and Ordem, because their setters build
            // storage keys from it.
            TipoInformacao = tipoInformacao;
            Descricao = descricao;
            // This goes through the setter, so a true ativo or a nonzero ordem is persisted
            // immediately, since the fields start at false and 0.
            Ativo = ativo;
            Ordem = ordem;
            TipoConteudo = tipoConteudo;
            AlertaAbaixoMeta = alertaAbaixoMeta;
            IndicadorWebsocket = indicadorWebsocket;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TipoInformacaoEnum TipoInformacao { get; set; }
        public string Descricao { get; set; }
        public bool Ativo
        {
            get => ativo;
            set
            {
                // Assigning the current value does nothing: nothing is persisted, no event is
                // raised and no toast is shown.
                if (!ativo.Equals(value))
                {
                    ativo = value;
                    // The existing key is removed first because Add throws when the key is already
                    // present.
                    if (Application.Current.Properties.ContainsKey(TipoInformacao.ToString()))
                        Application.Current.Properties.Remove(TipoInformacao.ToString());
                    Application.Current.Properties.Add(TipoInformacao.ToString(), value);

                    Utilidades.AtualizaOrdemInformacoes();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Ativo)));

                    if (Utilidades.TelaMontada)
                        UserDialogs.Instance.Toast("Status alterado com sucesso!");
                }
            }
        }
        public int Ordem
        {
            get => ordem;
            set
            {
                if (!ordem.Equals(value))
                {
                    ordem = value;
                    if (Application.Current.Properties.ContainsKey("Ordem" + TipoInformacao.ToString()))
                        Application.Current.Properties.Remove("Ordem" + TipoInformacao.ToString());
                    // The "Ordem" prefix keeps this key apart from the Ativo key, which is the
                    // bare TipoInformacao name.
                    Application.Current.Properties.Add("Ordem" + TipoInformacao.ToString(), value);

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Ordem)));
                }
            }
        }

        public TipoConteudoEnum TipoConteudo { get; set; }
        public bool AlertaAbaixoMeta { get; set; }
        public string IndicadorWebsocket { get; set; }
    }
}
