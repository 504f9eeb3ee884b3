/*
 * Shows a list of waiting items for a unit or a section, with the user's name and the time of the
 * last update. The constructor fills the list from a response it is given. AtualizarCommand builds
 * a JSON request whose ids depend on Nivel.Tipo and sends it through MensagemWebsocket with a
 * success callback. That callback deserializes the reply and then either rebuilds the list or
 * shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.Model;
using ZendeVik.Util;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    public class ListagemSenhasViewModel : ViewModelBase
    {
        Page Page { get; set; }
        /// <summary>
        /// Nivel.Tipo "unidade" marks a unit; any other value is treated as a section. This choice
        /// sets both the request ids and the wording of the empty-list alert.
        /// </summary>
        Model.Nivel Nivel { get; set; }

        public bool IsRefreshing 
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// MontaLista replaces this collection rather than editing it, so bindings only see new
        /// data after OnPropertyChanged("Lista").
        /// </summary>
        public ObservableCollection<ListagemSenhaResponseItem> Lista { get; set; }

        public string AtualizadoEm
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string NomeUsuario
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ListagemSenhasViewModel(Page page, ListagemSenha listagemSenha, Nivel nivel) : base(page)
        {
            Page = page;
            Nivel = nivel;
            OnPropertyChanged("Lista");
            MontaLista(listagemSenha.Response.Lista);

            // The Properties indexer throws if "nomeUsuario" was never stored.
            NomeUsuario = Application.Current.Properties["nomeUsuario"].ToString();
            // The timestamp is day/month/year with a 24-hour clock.
            AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

        }

        /// <summary>
        /// Each call creates a fresh collection. A null lista throws in the foreach.
        /// </summary>
        void MontaLista(List<ListagemSenhaResponseItem> lista)
        {
            Lista = new ObservableCollection<ListagemSenhaResponseItem>();
            foreach (ListagemSenhaResponseItem s in lista)
            {
                // The formatted wait time is written onto each incoming item itself, so the
                // caller's objects are changed.
                s.TempoEsperaRealFormatado = Utilidades.FormataHorario(s.TempoEsperaReal);
                Lista.Add(s);
            }
                
        }

        /// <summary>
        /// Every read of this property returns a new Command instance.
        /// </summary>
        public Command AtualizarCommand
        {
            get
            {
                return new Command(async () =>
                {
                    Action<string> sucesso = (result) =>
                    {
                        // Any failure while parsing, including a reply without Response, is
                        // reported as a connection problem.
                        try
                        {
                            ListagemSenha listagemSenha = JsonConvert.DeserializeObject<ListagemSenha>(result);
                            // When the list is null or empty, the previous list and AtualizadoEm
                            // stay as they were and only an alert appears.
                            if (listagemSenha.Response.Lista != null && listagemSenha.Response.Lista.Count > 0)
                            {
                                AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                                MontaLista(listagemSenha.Response.Lista);
                                OnPropertyChanged("Lista");
                            }
                            else
                            {
                                string tipoNivel = "";
                                if (Nivel.Tipo == "unidade")
                                {
                                    tipoNivel = "unidade.";
                                }
                                else
                                {
                                    tipoNivel = "seção.";
                                }
                                 Acr.UserDialogs.UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig() { Message = "Não há senhas em espera nesta " + tipoNivel, OkText = "Fechar" });
                                
                            }
                        }
                        catch (Exception)
                        {
                            Acr.UserDialogs.UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig() { Title = "", Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente." , OkText = "Fechar" });
                            
                        }

                    };

                    JObject itens;
                    // A section sends its parent's id as the unit. For example, Id 7 with IdPai 3
                    // sends id_unidade 3 and id_secao 7; a unit sends its own Id with id_secao 0.
                    if(Nivel.Tipo == "unidade")
                    {
                        itens = new JObject(
                        new JProperty("tipo", "listagemSenha"),
                        new JProperty("id_unidade", Nivel.Id),
                        new JProperty("id_secao", 0)
                        );
                    }
                    else
                    {
                        itens = new JObject(
                        new JProperty("tipo", "listagemSenha"),
                        new JProperty("id_unidade", Nivel.IdPai),
                        new JProperty("id_secao", Nivel.Id)
                        );
                    }

                    await MensagemWebsocket(itens, sucesso, null, null);

                    // This runs after the await whatever the outcome, so the refresh indicator is
                    // cleared.
                    IsRefreshing = false;
                });
            }
        }
    }
}
