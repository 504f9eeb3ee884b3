/*
 * Shows one attendant's statistics as a list of label/value rows and lets the user refresh them,
 * go back to the home screen, or open the phone or filter screens. The constructor stores the
 * attendant and its parent level, fills Items through MontarDados, and reads the unread
 * notification count from the local database. A MessagingCenter subscription then keeps that count
 * current. The refresh and home commands send a JSON request through the base class's
 * MensagemWebsocket with a callback. Those callbacks parse the reply and move any UI change onto
 * the main thread.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using ZendeVik.Util;
using ZendeVik.Model;
using ZendeVik.View;

namespace ZendeVik.ViewModel
{
    class AtendentesViewModel : ViewModelBase
    {
        /// <summary>
        /// MontarDados clears and refills this collection in place rather than replacing it.
        /// </summary>
        public ObservableCollection<Item> Items { get; set; }

        public bool IsOcupado
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string AtualizadoEm
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string NomeUsuario
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        private Page Page { get; set; }

        private AtendenteResponseItem Atendente { get; set; }

        /// <summary>
        /// Sent as idPesquisa when refreshing; it is kept apart from the Atendente object, which a
        /// refresh replaces.
        /// </summary>
        private int IdAtendente { get; set; }

        /// <summary>
        /// Used to build the phone screen's key and handed to the filter screen.
        /// </summary>
        private Nivel NivelPai { get; set; }

        public int QuantidadeNotificacoes
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public AtendentesViewModel(Page page, AtendenteResponseItem atendente, int idAtendente, Nivel nivelPai) : base(page)
        {
            Page = page;
            Atendente = atendente;
            IdAtendente = idAtendente;
            NivelPai = nivelPai;
            // The key is read with the indexer directly, so it must already be stored in the
            // application properties when this view model is built.
            NomeUsuario = Xamarin.Forms.Application.Current.Properties["nomeUsuario"].ToString();
            // Day/month/year with a 24-hour clock; it is set only here, so a refresh does not
            // change it.
            AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            Items = new ObservableCollection<Item>();
            MontarDados();
            QuantidadeNotificacoes = App.Database.BuscarQuantidadeNotificacoesNaoLidas();
            // The message carries the count as a string; Convert.ToInt32 turns null into 0 and
            // throws on text that is not a number.
            MessagingCenter.Subscribe<string>(this, "QuantidadeNotificacoes", (quantidade) => { QuantidadeNotificacoes = Convert.ToInt32(quantidade); });
        }

        /// <summary>
        /// Rows are always added in the same order: ten basic rows, then the evaluation rows and
        /// the phone row only when their conditions hold.
        /// </summary>
        void MontarDados()
        {
            Items.Clear();
            Items.Add(new Item("Nome", Atendente.NomeAtendente.ToString()));
            Items.Add(new Item("Atendimentos", Atendente.Atendimentos.ToString()));
            Items.Add(new Item("Congelamentos", Atendente.Congelamentos.ToString()));
            Items.Add(new Item("Horário Primeiro Login", Atendente.HorarioPrimeiroLogin));
            Items.Add(new Item("Tempo Primeiro Login", Utilidades.FormataHorario(Atendente.PrimeiroLogin)));
            Items.Add(new Item("Tempo Atendimento", Utilidades.FormataHorario(Atendente.TempoAtendimento)));
            Items.Add(new Item("Tempo Suspensão", Utilidades.FormataHorario(Atendente.TempoSuspensao)));
            Items.Add(new Item("TMA", Utilidades.FormataHorario(Atendente.Tma)));
            Items.Add(new Item("Total de Suspensão", Atendente.TotalSuspensao.ToString()));
            Items.Add(new Item("Último Logout", Utilidades.FormataHorario(Atendente.UltimoLogout)));
            // All seven evaluation fields at zero are treated as "no evaluation data" and the
            // whole block is skipped. If even one field is nonzero, for example TotalBom 1 with
            // everything else 0, all seven rows appear.
            if (Atendente.NivelAvaliacao != 0 ||
                Atendente.Nota != 0 ||
                Atendente.NotaMaxima != 0 ||
                Atendente.TotalBom != 0 ||
                Atendente.TotalOtimo != 0 ||
                Atendente.TotalRegular != 0 ||
                Atendente.TotalRuim != 0)
            {
                // The level is shown with a percent sign, so 85 becomes "85%".
                Items.Add(new Item("Nível Avaliação", Atendente.NivelAvaliacao.ToString() + "%"));
                Items.Add(new Item("Nota", Atendente.Nota.ToString()));
                Items.Add(new Item("Nota Máxima", Atendente.NotaMaxima.ToString()));
                Items.Add(new Item("Qtd Avaliações Bom", Atendente.TotalBom.ToString()));
                Items.Add(new Item("Qtd Avaliações Ótimo", Atendente.TotalOtimo.ToString()));
                Items.Add(new Item("Qtd Avaliações Regular", Atendente.TotalRegular.ToString()));
                Items.Add(new Item("Qtd Avaliações Ruim", Atendente.TotalRuim.ToString()));
            }
            // Null, empty and "0" all count as having no phone, so no row is added.
            if (Atendente.Telefone != null && Atendente.Telefone != "" && Atendente.Telefone != "0")
            {
                Items.Add(new Item("Telefone", Atendente.Telefone));
            }
        }

        public Command AtualizarCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The command runs only when Utilidades.ValidaUltimoToque allows it, and then
                    // records this touch time so the next check sees it.
                    if (Utilidades.ValidaUltimoToque())
                    {
                        Utilidades.LastTouch = DateTime.Now;
                        try
                        {
                            IsOcupado = true;
                            // The busy flag is cleared inside this callback, not after the await,
                            // so it stays set until the reply is handled. An empty or missing list
                            // clears it too, and the rows stay unchanged.
                            Action<string> acao = (string result) =>
                            {
                                Atendente x = JsonConvert.DeserializeObject<Atendente>(result);
                                if (x.Response.Lista != null && x.Response.Lista.Count > 0)
                                {
                                    // Only the first entry of the list is used; the request asks
                                    // for a single attendant by id. The reply arrives off the main
                                    // thread, so the bound list is rebuilt on the main thread.
                                    Atendente = x.Response.Lista.ToArray()[0];
                                    Device.BeginInvokeOnMainThread(MontarDados);
                                }
                                IsOcupado = false;
                            };
                            // This asks for one attendant: both tipo and nivel are "atendente",
                            // searched by IdAtendente.
                            JObject restRequest = new JObject(new JProperty("tipo", "atendente"), new JProperty("nivel", "atendente"), new JProperty("idPesquisa", IdAtendente));
                            await MensagemWebsocket(restRequest, acao, null, null);
                        }
                        catch (Exception)
                        {
                            // A failure while sending resets the busy flag before the alert, so
                            // the screen does not stay marked busy.
                            IsOcupado = false;
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Title = "",
                                Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                                OkText = "Fechar"
                            });
                        }
                    }
                });
            }
        }

        public Command HomeCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (Utilidades.ValidaUltimoToque())
                    {
                        Utilidades.LastTouch = DateTime.Now;
                        try
                        {
                            // Before showing Home, the callback drops the saved "UltimaTela"
                            // property. It then replaces MainPage with a new NavigationPage rooted
                            // at Home for the root level, which discards the current navigation
                            // stack.
                            Action<string> acao = (string result) =>
                            {
                                ZendeVik.Model.Situacao situacao = JsonConvert.DeserializeObject<ZendeVik.Model.Situacao>(result);
                                Utilidades.RemovePropriedade("UltimaTela");
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var navigationPage = new NavigationPage(new Home(situacao, Utilidades.NivelRoot, null, false))
                                    {
                                        BarBackgroundColor = Color.FromHex("#1a5f89"),
                                        BarTextColor = Color.White
                                    };
                                    Xamarin.Forms.Application.Current.MainPage = navigationPage;
                                });
                            };
                            // The situation is requested for the root level, by its Tipo and Id.
                            JObject restRequest = new JObject(new JProperty("tipo", "situacao"), new JProperty("nivel", Utilidades.NivelRoot.Tipo), new JProperty("idPesquisa", Utilidades.NivelRoot.Id));
                            await MensagemWebsocket(restRequest, acao, null, null);
                        }
                        catch (Exception)
                        {
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Title = "",
                                Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                                OkText = "Fechar"
                            });
                        }
                    }
                });
            }
        }

        public Command ChamadaTelefonicaCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The attendant's name is passed twice. The key is built from the parent
                    // level, so a level named "Sul" with Id 3 gives "Atendentes_Sul_3".
                    await Page.Navigation.PushAsync(new Telefones(Atendente.NomeAtendente, "Atendentes_" + NivelPai.Nome + "_" + NivelPai.Id, Atendente.IdAtendente, Atendente.Telefone, Atendente.NomeAtendente));
                });
            }
        }

        public Command FiltrarCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // This goes through the base class's Navigation, not Page.Navigation as in
                    // ChamadaTelefonicaCommand.
                    await Navigation.PushAsync(new Filtro(NivelPai));
                });
            }
        }

        /// <summary>
        /// One display row: Campo is the label and Valor the already formatted text.
        /// </summary>
        public class Item
        {
            public string Campo { get; set; }

            public string Valor { get; set; }

            public Item(string Campo, string Valor)
            {
                this.Campo = Campo;
                this.Valor = Valor;
            }
        }
    }
}
