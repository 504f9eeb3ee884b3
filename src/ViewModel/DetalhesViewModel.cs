/*
 * Shows one row per child of a parent level, each with the value of the selected indicator, and
 * lets the user drill down, refresh, filter, call or go home. The constructor works out the child
 * level type from the parent. MontaItens turns a stratification response into the bound Items
 * list, and AtualizarCommand later sends a new request and passes the reply back through
 * MontaItens on the main thread. Drill-down, refresh and home each send a JObject through
 * MensagemWebsocket and handle the reply in a callback that parses the JSON and then navigates or
 * updates state. nivelPai, tipoNivelFilho and Informacao are set at construction and used by every
 * command.
 */
namespace ZendeVik.ViewModel
{
    using Acr.UserDialogs;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using ZendeVik.Enum;
    using ZendeVik.Model;
    using ZendeVik.Util;
    using ZendeVik.View;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Xamarin.Forms;

    /// <summary>
    /// View model for the detail list. It relies on ViewModelBase for GetValue/SetValue property
    /// storage, Navigation and MensagemWebsocket.
    /// </summary>
    class DetalhesViewModel : ViewModelBase
    {
        /// <summary>
        /// The page passed in at construction; FiltrarCommand navigates through its Navigation.
        /// </summary>
        Page page;
        /// <summary>
        /// Rows bound to the list; MontaItens clears and refills this same collection instead of
        /// replacing it.
        /// </summary>
        public ObservableCollection<Item> Items { get; set; }
        /// <summary>
        /// One list row. Descricao holds the formatted indicator total, not a text description, and
        /// for sections Nome carries the parent's name in parentheses.
        /// </summary>
        public class Item
        {
            public Item(int id, string nome, string descricao, string telefone, string nomeResponsavel)
            {
                Id = id;
                Nome = nome;
                Descricao = descricao;
                Telefone = telefone;
                NomeResponsavel = nomeResponsavel;
            }
            public int Id { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public string Telefone { get; set; }
            public string NomeResponsavel { get; set; }
        }

        /// <summary>
        /// The level whose children are listed; AtualizarCommand replaces its Filhos when it is a
        /// unit.
        /// </summary>
        private Model.Nivel nivelPai;
        /// <summary>
        /// Type name of the level one step below nivelPai. It is compared with "atendente" and
        /// "secao" to choose request shapes, navigation targets and row labels.
        /// </summary>
        private string tipoNivelFilho;

        /// <summary>
        /// The selected indicator. Its TipoInformacao picks the metric shown in each row, and its
        /// IndicadorWebsocket is sent on refresh.
        /// </summary>
        private Model.Informacao Informacao;

        /// <summary>
        /// Cleared by AtualizarCommand after its request returns or fails; nothing in this class
        /// sets it to true.
        /// </summary>
        public bool IsRefreshing { get { return GetValue<bool>(); } set { SetValue(value); } }
        /// <summary>
        /// Set to the description of the child level type in the constructor; Titulo2 gets the
        /// indicator description in MontaItens.
        /// </summary>
        public string Titulo1 { get { return GetValue<string>(); } set { SetValue(value); } }
        public string Titulo2 { get { return GetValue<string>(); } set { SetValue(value); } }
        public string Titulo3 { get { return GetValue<string>(); } set { SetValue(value); } }
        /// <summary>
        /// Time of the last data load, as day/month/year with 24-hour hours and minutes.
        /// </summary>
        public string AtualizadoEm { get { return GetValue<string>(); } set { SetValue(value); } }
        public string NomeUsuario { get { return GetValue<string>(); } set { SetValue(value); } }
        /// <summary>
        /// Unread notification count. It is read from the local database at construction and then
        /// updated by the MessagingCenter subscription.
        /// </summary>
        public int QuantidadeNotificacoes { get { return GetValue<int>(); } set { SetValue(value); } }
        /// <summary>
        /// Order matters here. tipoNivelFilho must be set before MontaItens runs, because the row
        /// filter and the section label read it, and Items must exist before it is filled.
        /// </summary>
        public DetalhesViewModel(Page page, Extratificar extratificar, Model.Nivel nivelPai, Model.Informacao informacao) : base(page)
        {
            this.page = page;
            this.nivelPai = nivelPai;
            Informacao = informacao;
            Items = new ObservableCollection<Item>();
            tipoNivelFilho = Utilidades.VerificaNivelAbaixo(nivelPai.Tipo);
            Titulo1 = Utilidades.DescricaoNivel(tipoNivelFilho);
            // Expects the user name to be stored already in the application properties; the
            // dictionary indexer throws on a missing key instead of returning null.
            NomeUsuario = App.Current.Properties["nomeUsuario"].ToString();
            AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            MontaItens(extratificar);
            QuantidadeNotificacoes = App.Database.BuscarQuantidadeNotificacoesNaoLidas();

            // The message sender is the count itself, sent as a string. Convert.ToInt32 turns null
            // into 0 and throws on text that is not a number.
            MessagingCenter.Subscribe<string>(this, "QuantidadeNotificacoes", (quantidade) =>
            {
                QuantidadeNotificacoes = Convert.ToInt32(quantidade);
            });
        }

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public Command HomeCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Runs only when ValidaUltimoToque passes, and then sets LastTouch to now.
                    // AtualizarCommand and SelecionarItem use the same guard.
                    if (Utilidades.ValidaUltimoToque())
                    {
                        Utilidades.LastTouch = DateTime.Now;
                        try
                        {
                            // Reply handler: parses the situation of the root level and removes
                            // the stored "UltimaTela" property before leaving this page.
                            Action<string> action = (result) =>
                            {
                                Situacao situacao = JsonConvert.DeserializeObject<Situacao>(result);
                                Utilidades.RemovePropriedade("UltimaTela");
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Home opens on the root level with no parent level.
                                    var page = new NavigationPage(new Home(situacao, Utilidades.NivelRoot, null, false))
                                    {
                                        BarBackgroundColor = Color.FromHex("#1a5f89"),
                                        BarTextColor = Color.White
                                    };
                                    // Replacing MainPage with a new NavigationPage drops the whole
                                    // current navigation stack, so the user cannot go back to this
                                    // page.
                                    Application.Current.MainPage = page;
                                });
                            };

                            // Asks for the situation of the root level, identified by its type and
                            // id.
                            JObject JObj = new JObject(new JProperty("tipo", "situacao"),
                                                       new JProperty("nivel", Utilidades.NivelRoot.Tipo),
                                                       new JProperty("idPesquisa", Utilidades.NivelRoot.Id));

                            await MensagemWebsocket(JObj, action, null);
                        }
                        catch (Exception)
                        {
                            // Handles failures raised while sending or awaiting the request by
                            // showing the connection message.
                            UserDialogs.Instance.Alert(new AlertConfig { Title = "", Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.", OkText = "Fechar" });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The command parameter is the tapped row.
        /// </summary>
        public Command<Item> ChamadaTelefonicaCommand
        {
            get
            {
                return new Command<Item>(async (item) =>
                {
                    // Non-attendant rows pass the child level type and the row's NomeResponsavel
                    // to Telefones.
                    if (!tipoNivelFilho.Equals("atendente"))
                    {
                        await Navigation.PushAsync(new Telefones(item.Nome, tipoNivelFilho, item.Id, item.Telefone, item.NomeResponsavel));
                    }
                    else
                    {
                        // Attendant rows pass a key built from the parent, for example parent Nome
                        // "Centro" and Id 7 give "Atendentes_Centro_7", and pass the row's own
                        // Nome where other levels pass NomeResponsavel.
                        await Navigation.PushAsync(new Telefones(item.Nome, "Atendentes_" + nivelPai.Nome + "_" + nivelPai.Id, item.Id, item.Telefone, item.Nome));
                    }
                });
            }
        }

        public Command AtualizarCommand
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
                            // Reply handler: parses the new stratification and updates
                            // AtualizadoEm.
                            Action<string> action = (result) =>
                            {
                                Extratificar extratificar = JsonConvert.DeserializeObject<Extratificar>(result);
                                AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                                // When the parent is a unit, its cached children are rebuilt from
                                // the reply as sections whose parent id is the unit's id. The list
                                // is rebuilt afterwards.
                                if (nivelPai.Tipo.Equals(NivelEnum.Unidade))
                                {
                                    nivelPai.Filhos.Clear();
                                    foreach (var filho in extratificar.Response.Lista)
                                    {
                                        nivelPai.Filhos.Add(new Model.Nivel(NivelEnum.Secao, filho.Id, filho.Nome, nivelPai.Id));
                                    }
                                }
                                // This runs inside the websocket callback, off the main thread, so
                                // the bound Items collection is rebuilt on the main thread.
                                Device.BeginInvokeOnMainThread(() => MontaItens(extratificar));
                            };

                            // The request carries the parent level and its id, the child level to
                            // stratify by, and the websocket name of the selected indicator.
                            JObject JObj = new JObject(new JProperty("tipo", "extratificar"),
                                                       new JProperty("nivelAtual", nivelPai.Tipo),
                                                       new JProperty("nivelExtratificacao", tipoNivelFilho),
                                                       new JProperty("idPesquisa", nivelPai.Id),
                                                       new JProperty("indicador", Informacao.IndicadorWebsocket));
                            // Sections also need their unit id: IdPaiAnterior is used when it is
                            // set, otherwise IdPai. For example, IdPaiAnterior null and IdPai 12
                            // send idUnidade 12.
                            if (nivelPai.Tipo.Equals(NivelEnum.Secao))
                            {
                                var nivel = Utilidades.BuscaNivel((int)nivelPai.Id, "secao", nivelPai.IdPai);
                                int id = nivel.IdPaiAnterior != null ? (int)nivel.IdPaiAnterior : (int)nivel.IdPai;
                                JObj.Add(new JProperty("idUnidade", id));
                            }
                            await MensagemWebsocket(JObj, action, null);

                            // The spinner is cleared once the request call returns, or in the
                            // catch when it throws.
                            IsRefreshing = false;
                        }
                        catch (Exception)
                        {
                            IsRefreshing = false;
                            UserDialogs.Instance.Alert(new AlertConfig { Title = "", Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.", OkText = "Fechar" });
                        }
                    }
                });
            }
        }

        public Command FiltrarCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Opens the filter page for the parent level, using the page given at
                    // construction.
                    await page.Navigation.PushAsync(new Filtro(nivelPai));
                });
            }
        }

        /// <summary>
        /// Handles a tap on a row. Because it is async void, callers cannot await it; failures
        /// raised in its body show the connection alert from the catch below.
        /// </summary>
        public async void SelecionarItem(ItemTappedEventArgs e)
        {
            if (Utilidades.ValidaUltimoToque())
            {
                Utilidades.LastTouch = DateTime.Now;
                try
                {
                    Item item = e.Item as Item;

                    // Non-attendant rows drill down into another Home for the tapped child;
                    // attendant rows open that attendant's detail page.
                    if (!tipoNivelFilho.Equals("atendente"))
                    {
                        Action<string> action = (result) =>
                        {
                            Situacao situacao = JsonConvert.DeserializeObject<Situacao>(result);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The next Home gets the tapped child, looked up through
                                // BuscaNivel, and gets nivelPai as its parent level.
                                Navigation.PushAsync(new Home(situacao, Utilidades.BuscaNivel(item.Id, tipoNivelFilho, nivelPai.Id), nivelPai, false));
                            });
                        };

                        JObject JObj = new JObject(new JProperty("tipo", "situacao"),
                                                   new JProperty("nivel", tipoNivelFilho),
                                                   new JProperty("idPesquisa", item.Id));
                        // Uses the same idUnidade rule as AtualizarCommand, but here the section
                        // is the tapped child, looked up under nivelPai.Id.
                        if (tipoNivelFilho.Equals("secao"))
                        {
                            var nivel = Utilidades.BuscaNivel(item.Id, "secao", nivelPai.Id);
                            int id = nivel.IdPaiAnterior != null ? (int) nivel.IdPaiAnterior : (int) nivel.IdPai;
                            JObj.Add(new JProperty("idUnidade", id));
                        }
                        await MensagemWebsocket(JObj, action, null);
                    }
                    else
                    {
                        Action<string> action = (result) =>
                        {
                            // The tapped attendant must be among nivelPai's cached children. If it
                            // is not, the reply is not parsed and an information alert is shown.
                            var nivel = nivelPai.Filhos.Find(x => x.Id == item.Id);
                            if (nivel != null)
                            {
                                Atendente atendente = JsonConvert.DeserializeObject<Atendente>(result);
                                // Only the first attendant in the reply is shown. A null or empty
                                // list leaves the user on this page with no message.
                                if (atendente.Response.Lista != null && atendente.Response.Lista.Count > 0)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Navigation.PushAsync(new Atendentes(atendente.Response.Lista.ToArray()[0], item.Id, nivelPai));
                                    });
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.Alert(new AlertConfig { Title = "Informação", Message = "Não foi encontrado detalhamento para este registro.", OkText = "Fechar" });
                            }
                        };

                        // Attendant requests use "atendente" for both tipo and nivel.
                        JObject JObj = new JObject(new JProperty("tipo", "atendente"),
                                                   new JProperty("nivel", "atendente"),
                                                   new JProperty("idPesquisa", item.Id));
                        await MensagemWebsocket(JObj, action, null);
                    }
                }
                catch (Exception)
                {
                    UserDialogs.Instance.Alert(new AlertConfig { Title = "", Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.", OkText = "Fechar" });
                }
            }
        }

        /// <summary>
        /// Rebuilds Items from a stratification response. It keeps only entries that pass the
        /// selection filter and pairs each one with the value of the selected indicator.
        /// </summary>
        private void MontaItens(Extratificar extratificar)
        {
            Items.Clear();
            // An empty Lista leaves Items empty.
            for (var i = 0; i < extratificar.Response.Lista.Count; i++)
            {
                var item = extratificar.Response.Lista[i];
                // Attendant entries are always kept. Other entries are kept only when the level
                // found for them under nivelPai passes VerificaNivelSelecionado.
                if (tipoNivelFilho.Equals(NivelEnum.Atendente) || Utilidades.VerificaNivelSelecionado(Utilidades.BuscaNivel(item.Id, tipoNivelFilho, nivelPai.Id)))
                {
                    // Stays empty when no entry in Utilidades.Informacoes matches the selected
                    // indicator, or when that type has no case in the switch below.
                    string total = "";
                    // Finds the catalogue entry for the selected indicator and gives Titulo2 its
                    // description; the break after the switch stops at the first match.
                    foreach (var informacao in Utilidades.Informacoes)
                    {
                        if (Informacao.TipoInformacao == informacao.TipoInformacao)
                        {
                            Titulo2 = informacao.Descricao;

                            // Time-based indicators are formatted through FormataHorario; counts
                            // are shown with plain ToString.
                            switch (Informacao.TipoInformacao)
                            {
                                case TipoInformacaoEnum.AtendimentoReal:
                                    total = Utilidades.FormataHorario(item.AtendimentoReal.ToString());
                                    break;
                                case TipoInformacaoEnum.Atendimentos:
                                    total = item.Atendimentos.ToString();
                                    break;
                                case TipoInformacaoEnum.EmAtendimento:
                                    total = item.EmAtendimento.ToString();
                                    break;
                                case TipoInformacaoEnum.EsperaReal:
                                    total = Utilidades.FormataHorario(item.EsperaReal.ToString());
                                    break;
                                case TipoInformacaoEnum.GuichesAtendendo:
                                    total = item.GuichesAtendendo.ToString();
                                    break;
                                case TipoInformacaoEnum.GuichesLogados:
                                    total = item.GuichesLogados.ToString();
                                    break;
                                case TipoInformacaoEnum.MaxCongelamento:
                                    total = Utilidades.FormataHorario(item.MaxCongelamento.ToString());
                                    break;
                                case TipoInformacaoEnum.SenhasAtendidas:
                                    total = item.SenhasAtendidas.ToString();
                                    break;
                                case TipoInformacaoEnum.SenhasCanceladas:
                                    total = item.SenhasCanceladas.ToString();
                                    break;
                                case TipoInformacaoEnum.TotalSenhasCongeladas:
                                    total = item.TotalSenhasCongeladas.ToString();
                                    break;
                                case TipoInformacaoEnum.SenhasDescongeladas:
                                    total = item.SenhasDescongeladas.ToString();
                                    break;
                                case TipoInformacaoEnum.SenhasNaFila:
                                    total = item.SenhasNaFila.ToString();
                                    break;
                                case TipoInformacaoEnum.GuichesSuspensos:
                                    total = item.GuichesSuspensos.ToString();
                                    break;
                                case TipoInformacaoEnum.Tmc:
                                    total = Utilidades.FormataHorario(item.Tmc.ToString());
                                    break;
                                case TipoInformacaoEnum.Tma:
                                    total = Utilidades.FormataHorario(item.Tma.ToString());
                                    break;
                                case TipoInformacaoEnum.Tme:
                                    total = Utilidades.FormataHorario(item.Tme.ToString());
                                    break;
                                case TipoInformacaoEnum.Tmpe:
                                    total = Utilidades.FormataHorario(item.Tmpe.ToString());
                                    break;
                                case TipoInformacaoEnum.SenhasNaoAtendidas:
                                    total = item.SenhasNaoAtendidas.ToString();
                                    break;
                                case TipoInformacaoEnum.SenhasFinalizadas:
                                    total = item.SenhasFinalizadas.ToString();
                                    break;
                                case TipoInformacaoEnum.ClientesAtendidos:
                                    total = item.ClientesAtendidos.ToString();
                                    break;
                                case TipoInformacaoEnum.TmaReal:
                                    total = Utilidades.FormataHorario(item.TmaReal.ToString());
                                    break;
                                case TipoInformacaoEnum.TmaEfetivo:
                                    total = Utilidades.FormataHorario(item.TmaEfetivo.ToString());
                                    break;
                                case TipoInformacaoEnum.TmeEfetivo:
                                    total = Utilidades.FormataHorario(item.TmeEfetivo.ToString());
                                    break;
                            }
                            break;
                        }
                    }

                    string nome = item.Nome;
                    // Sections are labelled with their parent's name, for example "Caixa" under
                    // parent "Centro" becomes "Caixa (Centro)".
                    if (tipoNivelFilho.Equals("secao"))
                    {
                        nome = nome + " (" + nivelPai.Nome + ")";
                    }
                    // The row id is the response entry's id, which ChamadaTelefonicaCommand and
                    // SelecionarItem use for their lookups and requests.
                    Items.Add(new Item(item.Id, nome, total, item.Telefone, item.NomeResponsavel));
                }
            }
        }
    }
}
