/*
 * Shows a per-unit summary beneath a parent node, built from an "extratificar" reply. Each row
 * holds logged and registered counters, TME, real wait and queue size, and the last three turn red
 * past configured targets. The constructor takes a reply that was already fetched, fills Lista
 * through MontaLista and subscribes to unread-notification counts. AtualizarCommand asks the
 * server again for the same parent and rebuilds the rows. Rows are kept only for units that pass
 * the selection check, and they are ordered by real wait, longest first. Item taps and HomeCommand
 * navigate away, and both are throttled through Utilidades.ValidaUltimoToque and LastTouch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.Enum;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.View;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    public class ResumoUnidadesViewModel : ViewModelBase
    {
        private Page Page { get; set; }
        /// <summary>
        /// The node whose units are listed. Its Tipo and Id form the refresh request, and it is
        /// handed to the Filtro page.
        /// </summary>
        private Nivel NivelPai { get; set; }
        public string AtualizadoEm
        {
            get { return GetValue<string>("AtualizadoEm"); }
            set { SetValue(value, "AtualizadoEm"); }
        }
        public string NomeUsuario
        {
            get { return GetValue<string>("NomeUsuario"); }
            set { SetValue(value, "NomeUsuario"); }
        }
        /// <summary>
        /// Set back to false once AtualizarCommand's request has been awaited. Nothing in this
        /// class sets it to true.
        /// </summary>
        public bool IsRefreshing
        {
            get { return GetValue<bool>("IsRefreshing"); }
            set { SetValue(value, "IsRefreshing"); }
        }
        /// <summary>
        /// A plain auto-property, so replacing it raises no change notice by itself.
        /// AtualizarCommand raises one after MontaLista.
        /// </summary>
        public ObservableCollection<Item> Lista { get; set; }
        public int QuantidadeNotificacoes
        {
            get { return GetValue<int>("QuantidadeNotificacoes"); }
            set { SetValue(value, "QuantidadeNotificacoes"); }
        }

        /// <summary>
        /// One summary row. As MontaLista fills it, Campo1 is the "logged/registered" text, Campo2
        /// the TME, Campo3 the real wait and Campo4 the queue count.
        /// </summary>
        public class Item
        {
            public Item(int id, string descricao, string campo1, int campo2, int campo3, int campo4)
            {
                Id = id;
                Descricao = descricao;
                Campo1 = campo1;
                Campo2 = campo2;
                Campo3 = campo3;
                Campo4 = campo4;
            }
            public int Id { get; set; }
            public string Descricao { get; set; }
            public string Campo1 { get; set; }
            public int Campo2 { get; set; }
            public int Campo3 { get; set; }
            public int Campo4 { get; set; }
            public Color CorCampo1
            {
                get
                {
                    return Color.Black;
                }
            }
            /// <summary>
            /// The target is read from stored properties on every get. Red is used only when a
            /// target exists, is above 0 and Campo2 exceeds it strictly. With a target of 600, a
            /// value of 601 is red and 600 stays black.
            /// </summary>
            public Color CorCampo2
            {
                get
                {
                    object oMetaUnidade = Utilidades.BuscaPropriedade("MetaUnidadeTme");
                    if (oMetaUnidade != null && (int)oMetaUnidade > 0)
                    {
                        if (Campo2 > (int)oMetaUnidade)
                        {
                            return Color.Red;
                        }
                    }
                    return Color.Black;
                }
            }
            /// <summary>
            /// Same rule as CorCampo2, applied to real wait against its own target.
            /// </summary>
            public Color CorCampo3
            {
                get
                {
                    object oMetaUnidade = Utilidades.BuscaPropriedade("MetaUnidadeEsperaReal");
                    if (oMetaUnidade != null && (int)oMetaUnidade > 0)
                    {
                        if (Campo3 > (int)oMetaUnidade)
                        {
                            return Color.Red;
                        }
                    }
                    return Color.Black;
                }
            }
            /// <summary>
            /// Same rule again, applied to the queue count against its own target.
            /// </summary>
            public Color CorCampo4
            {
                get
                {
                    object oMetaUnidade = Utilidades.BuscaPropriedade("MetaUnidadeSenhasNaFila");
                    if (oMetaUnidade != null && (int)oMetaUnidade > 0)
                    {
                        if (Campo4 > (int)oMetaUnidade)
                        {
                            return Color.Red;
                        }
                    }
                    return Color.Black;
                }
            }
            public string DescricaoCampo1
            {
                get
                {
                    return Campo1;
                }
            }
            public string DescricaoCampo2
            {
                get
                {
                    // Campo2 and Campo3 are shown through Utilidades.FormataHorario, while Campo4
                    // is shown as a plain number.
                    return Utilidades.FormataHorario(Campo2);
                }
            }
            public string DescricaoCampo3
            {
                get
                {
                    return Utilidades.FormataHorario(Campo3);
                }
            }
            public string DescricaoCampo4
            {
                get
                {
                    return Campo4.ToString();
                }
            }
        }

        public ResumoUnidadesViewModel(Page page, Extratificar extratificar, Nivel nivelPai) : base(page)
        {
            Page = page;
            NivelPai = nivelPai;
            OnPropertyChanged("Lista");
            // Properties is a dictionary, so a missing "nomeUsuario" key throws here and stops
            // construction.
            NomeUsuario = Xamarin.Forms.Application.Current.Properties["nomeUsuario"].ToString();
            AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            MontaLista(extratificar);
            // The start value comes from the local database. Later values arrive through the
            // message subscribed to below.
            QuantidadeNotificacoes = App.Database.BuscarQuantidadeNotificacoesNaoLidas();
            // The message carries the count as text. Convert.ToInt32 throws if that text is not
            // numeric.
            MessagingCenter.Subscribe<string>(this, "QuantidadeNotificacoes", (quantidade) =>
            {
                QuantidadeNotificacoes = Convert.ToInt32(quantidade);
            });
        }
        public void MontaLista(Extratificar extratificar)
        {
            // A new collection is built on each call, so the bound view needs a "Lista" change
            // notice to pick it up.
            Lista = new ObservableCollection<Item>();
            // Sorts the reply's own list in place, so the caller's Extratificar object is
            // reordered too.
            extratificar.Response.Lista.Sort(new EsperaRealComparer());
            foreach (var item in extratificar.Response.Lista)
            {
                // Units that fail the selection check are left out, so the row count can be
                // smaller than the reply's.
                if (Utilidades.VerificaNivelSelecionado(Utilidades.BuscaNivel(item.Id, NivelEnum.Unidade)))
                {
                    // For example, 3 logged of 5 registered gives Campo1 "3/5".
                    Lista.Add(new Item(item.Id, item.Nome, item.GuichesLogados + "/" + item.GuichesCadastrados, item.Tme, item.EsperaReal, item.SenhasNaFila));
                }
            }
        }

        public void SelecionarItem(Xamarin.Forms.ItemTappedEventArgs e)
        {
            // A tap too soon after the last accepted one is ignored. LastTouch is stamped before
            // the work, so a quick second tap is rejected.
            if (Utilidades.ValidaUltimoToque())
            {
                Utilidades.LastTouch = System.DateTime.Now;
                try
                {
                    var i = (Item)e.Item;
                    // A failed cast or lookup lands in the catch and shows the connection alert.
                    IrParaNivel(Utilidades.BuscaNivel(i.Id, "unidade"));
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
        }

        public Command AtualizarCommand =>
            new Command(async () =>
            {
                Action<string> result = (res) =>
                {
                    try
                    {
                        Extratificar extratificar = JsonConvert.DeserializeObject<Extratificar>(res);
                        // A null or empty list keeps the current rows and timestamp and only shows
                        // an alert.
                        if (extratificar.Response.Lista != null && extratificar.Response.Lista.Count > 0)
                        {
                            AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                            MontaLista(extratificar);
                            OnPropertyChanged("Lista");
                        }
                        else
                        {
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Message = "Não há registros para este indicador.",
                                OkText = "Fechar"
                            });
                        }
                    }
                    catch (System.Exception)
                    {
                        UserDialogs.Instance.Alert(new AlertConfig
                        {
                            Title = "",
                            Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                            OkText = "Fechar"
                        });
                    }
                };
                // Repeats the parent's level and id, asks for a breakdown by unit and names "tme"
                // as the indicator. The rows are still sorted locally by real wait.
                var json = new JObject(
                    new JProperty("tipo", "extratificar"),
                    new JProperty("nivelAtual", NivelPai.Tipo),
                    new JProperty("nivelExtratificacao", "unidade"),
                    new JProperty("idPesquisa", NivelPai.Id),
                    new JProperty("indicador", "tme")
                );
                await MensagemWebsocket(json, result, null, null);
                // Cleared once MensagemWebsocket's task completes, whatever the reply was.
                IsRefreshing = false;
            });
        public Command HomeCommand =>
            new Command(async () =>
            {
                if (Utilidades.ValidaUltimoToque())
                {
                    Utilidades.LastTouch = System.DateTime.Now;
                    try
                    {
                        var result = new System.Action<string>(
                            (res) =>
                            {
                                Situacao situacao = JsonConvert.DeserializeObject<Situacao>(res);
                                // The stored "UltimaTela" entry is removed before the app goes
                                // back to Home.
                                Utilidades.RemovePropriedade("UltimaTela");
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Setting MainPage replaces the whole navigation stack with a
                                    // new one rooted at Home for the root node.
                                    NavigationPage navigationPage = new NavigationPage(new Home(situacao, Utilidades.NivelRoot))
                                    {
                                        BarBackgroundColor = Color.FromHex("#1a5f89"),
                                        BarTextColor = Color.White
                                    };
                                    Application.Current.MainPage = navigationPage;
                                });
                            });
                        var json = new JObject(
                            new JProperty("tipo", "situacao"),
                            new JProperty("nivel", Utilidades.NivelRoot.Tipo),
                            new JProperty("idPesquisa", Utilidades.NivelRoot.Id)
                        );
                        await MensagemWebsocket(json, result, null, null);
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

        /// <summary>
        /// Opens the filter page for the same parent node.
        /// </summary>
        public Command FiltrarCommand => new Command(async () => await Navigation.PushAsync(new Filtro(NivelPai)));

        public class EsperaRealComparer : IComparer<ExtratificarResponseItem>
        {
            /// <summary>
            /// Sorts in descending order of EsperaReal. For example 120, 300, 45 becomes 300, 120,
            /// 45. Equal values return 0, and List.Sort is not stable, so ties may swap.
            /// </summary>
            public int Compare(ExtratificarResponseItem x, ExtratificarResponseItem y)
            {
                if ((x.EsperaReal) == (y.EsperaReal))
                {
                    return 0;
                }
                if ((x.EsperaReal) > (y.EsperaReal))
                {
                    return -1;
                }
                return 1;
            }
        }
    }
}
