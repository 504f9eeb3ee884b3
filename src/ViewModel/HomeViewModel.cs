/*
 * Drives the dashboard page for one level of a hierarchy. It holds that level (Nivel), the level's
 * last-fetched status (Situacao) and the page, and turns user commands into JSON websocket
 * requests whose reply callbacks redraw the page or push detail pages. Construction rebuilds the
 * shared indicator list, fills the header texts and records the breadcrumb chain; when asked, it
 * also replays the saved last screen by pushing one Home per ancestor. Each time the page appears
 * it saves the current level as the last screen, then either draws the Situacao it was given or
 * requests a fresh one. Most commands are gated by Utilidades.ValidaUltimoToque, and page changes
 * inside reply callbacks are posted with Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.View;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.Enum;
using Acr.UserDialogs;

namespace ZendeVik.ViewModel
{
    /// <summary>
    /// Callers must pass a Home page, because several methods cast the page to Home to call
    /// MontarTela or reach NiveisNavegacao.
    /// </summary>
    public class HomeViewModel : ViewModelBase
    {
        /// <summary>
        /// The owning page, used for dialogs, for navigation from commands and for the Home casts.
        /// </summary>
        private Page page;
        /// <summary>
        /// The status shown for this level. The constructor may pass one with a null Response,
        /// which makes ViewIsAppearing fetch a fresh one; each successful Atualizar reply replaces
        /// it.
        /// </summary>
        private Situacao situacao;
        /// <summary>
        /// The level this page shows. Its Id, Tipo, IdPai, Pai and Filhos drive every request built
        /// here, and ExtratificarCommand rewrites its Filhos.
        /// </summary>
        private ZendeVik.Model.Nivel nivel;
        /// <summary>
        /// True only for the page that should restore the saved last screen. Pages pushed from Init
        /// and NavegaPai get false, so the restore runs once and does not start again from each
        /// pushed page.
        /// </summary>
        private bool VerificaUltimaPagina;

        /// <summary>
        /// Busy flag for the pull-to-refresh spinner, stored through the base class
        /// GetValue/SetValue.
        /// </summary>
        public bool IsOcupado {
            get
            {
                return GetValue<bool>();

            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Time of the last data load as text in dd/MM/yyyy HH:mm form, set in the constructor and
        /// again when each Atualizar reply arrives.
        /// </summary>
        public string AtualizadoEm
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// User name shown in the header, copied once in the constructor from the application
        /// properties.
        /// </summary>
        public string NomeUsuario
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Label for the kind of level, derived from nivel.Tipo by Utilidades.DescricaoNivel.
        /// </summary>
        public string DescricaoNivel
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Page title, set to the level's name.
        /// </summary>
        public string Titulo
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Unread notification count. It is first read from the local database, then updated by
        /// "QuantidadeNotificacoes" messages.
        /// </summary>
        public int QuantidadeNotificacoes
        {
            get
            {
                return GetValue<int>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// nivelPai becomes nivel.Pai, which mutates the caller's Nivel object. The breadcrumb and
        /// NavegaPai both follow that Pai chain.
        /// </summary>
        public HomeViewModel(Page page, Situacao situacao, Nivel nivel, Nivel nivelPai, bool verificaUltimaPagina) : base(page)
        {
            // Runs before the fields are assigned because it only touches the shared Utilidades
            // state and the application properties, never this instance's level.
            InicializaInformacoes();
            this.page = page;
            this.situacao = situacao;
            this.nivel = nivel;
            VerificaUltimaPagina = verificaUltimaPagina;
            nivel.Pai = nivelPai;
            DescricaoNivel = Utilidades.DescricaoNivel(nivel.Tipo);
            Titulo = nivel.Nome;
            // The "nomeUsuario" key must already exist in Application.Current.Properties, because
            // the dictionary indexer throws when a key is missing.
            NomeUsuario = Application.Current.Properties["nomeUsuario"].ToString();
            AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

            // Init is async void and is not awaited, so the constructor finishes and the rest of
            // the setup runs while the restore navigation is still pending.
            if(VerificaUltimaPagina)
            {
                Init();
            }

            // Fills the page's breadcrumb list from this level up to the root.
            MontaNiveisNavegacao(nivel);

            QuantidadeNotificacoes = App.Database.BuscarQuantidadeNotificacoesNaoLidas();

            // The payload arrives as a string. Convert.ToInt32 turns null into 0 and throws on
            // non-numeric text.
            MessagingCenter.Subscribe<string>(this, "QuantidadeNotificacoes", (string quantidade) => 
            {
                QuantidadeNotificacoes = Convert.ToInt32(quantidade);
            });
        }

        /// <summary>
        /// Runs on every appearance, not only the first one, so the last-screen record and the data
        /// fetch are repeated each time the user comes back to this page.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {            
            // Not awaited; it can push the notifications page while this method goes on drawing
            // the current one.
            ProcessaNotificacao();
            
            UserDialogs.Instance.HideLoading();

            // nivel.Id must be set. A missing parent id is stored as 0.
            UltimaTela ultimaTela = new UltimaTela(nivel.Id.Value, nivel.Tipo, nivel.IdPai == null ? 0 : nivel.IdPai.Value);

            // Section pages also store the section itself, which needs a non-null IdPai because of
            // the .Value access.
            if (nivel.Tipo == NivelEnum.Secao)
            {
                ultimaTela.Secao = new Nivel(nivel.Tipo, nivel.Id, nivel.Nome, nivel.IdPai.Value);
            }

            // The serialized UltimaTela is what Init later reads back on a restoring start, and
            // HomeCommand removes it.
            Utilidades.AdicionaPropriedade("UltimaTela", JsonConvert.SerializeObject(ultimaTela));

            // A Situacao with a null Response means nothing has been fetched yet, for example the
            // fresh Situacao objects NavegaPai passes, so a request is sent. Otherwise the given
            // data is drawn at once.
            if (situacao.Response == null)
            {
                Atualizar();
            }
            else
            {
                ((Home)page).MontarTela(situacao);
            }

            // Pushes the introduction pages as long as the "apresentacao_visualizada" property is
            // absent. Nothing shown here sets that property.
            if(Utilidades.BuscaPropriedade("apresentacao_visualizada")== null)
            {
                Navigation.PushAsync(new Apresentacao());
            }
        }

        /// <summary>
        /// Consumes a one-shot flag left in the local database: a non-empty "notificacao_aberta"
        /// opens the notifications page once.
        /// </summary>
        public async void ProcessaNotificacao()
        {
            string notificacaoAberta = App.Database.BuscarPropriedade("notificacao_aberta");

            if(notificacaoAberta != null && !notificacaoAberta.Equals(""))
            {
                // The flag is deleted before the push, so coming back to this page from
                // Notificacoes does not open that page again.
                await App.Database.ExcluirPropriedade("notificacao_aberta");

                await Navigation.PushAsync(new Notificacoes());
            }
        }

        /// <summary>
        /// Restores navigation to the screen saved in "UltimaTela", but only when that screen's
        /// level type differs from this page's type. When the types match, or nothing was saved, it
        /// does nothing.
        /// </summary>
        private async void Init()
        {
            
            if (Application.Current.Properties.ContainsKey("UltimaTela"))
            {
                // Parses the JSON written earlier from an UltimaTela object. Malformed text would
                // throw inside this async void method.
                UltimaTela ultimaTela = JsonConvert.DeserializeObject<UltimaTela>(Application.Current.Properties["UltimaTela"].ToString());

                if (!ultimaTela.Nivel.Equals(nivel.Tipo))
                {
                    // The returned value is not used here.
                    Utilidades.VerificaNivelAbaixo(nivel.Tipo);

                    // Looks up the saved level by id, type and parent id. The Nivel returned
                    // carries the Pai chain that NavegaPai walks.
                    var nivelPai = Utilidades.BuscaNivel(ultimaTela.Id, ultimaTela.Nivel, ultimaTela.IdPai);

                    // When the saved level cannot be found, this page's own level is pushed again
                    // with the restore flag off, so that page does not try to restore.
                    if (nivelPai == null)
                    {
                        await Navigation.PushAsync(new Home(situacao, nivel, nivel.Pai, false));
                    }
                    else
                    {
                        NavegaPai(nivelPai);
                    }
                }
            }            
        }

        /// <summary>
        /// Pushes one Home per level from the top of the Pai chain down to the given level. The
        /// recursion runs before the push, so ancestors are pushed first. Root-type levels and
        /// levels that VerificaNivelAtivo rejects are skipped. For example, with a chain section →
        /// unit → city where city has the root type, the pushes are unit, then section.
        /// </summary>
        private async void NavegaPai(Nivel nivel)
        {
            if (nivel.Pai != null)
            {
                NavegaPai(nivel.Pai);

                if(!Utilidades.NivelRoot.Tipo.Equals(nivel.Tipo) && Utilidades.VerificaNivelAtivo(nivel.Tipo))
                {
                    // Each pushed page gets a new Situacao and false, so it loads its own data on
                    // appearing and does not start another restore.
                    await Navigation.PushAsync(new Home(new Situacao(), nivel, nivel.Pai, false));
                }                
            }
            else
            {
                if (!Utilidades.NivelRoot.Tipo.Equals(nivel.Tipo) && Utilidades.VerificaNivelAtivo(nivel.Tipo))
                {
                    await Navigation.PushAsync(new Home(new Situacao(), nivel, nivel.Pai, false));
                }                
            }
        }

        /// <summary>
        /// The getter builds a new Command on each read, so each binding gets its own instance. The
        /// same applies to the other command properties.
        /// </summary>
        public Command MaisOpcoesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    string result = await page.DisplayActionSheet("Mais", "Cancelar", null, new string[] { "Home", "Atualizar"});

                    // DisplayActionSheet can return null when the sheet is dismissed, which
                    // matches neither option.
                    if(result == "Atualizar")
                    {
                        AtualizarCommand.Execute(null);
                    }
                    else if(result == "Home")
                    {
                        HomeCommand.Execute(null);
                    }
                });
            }
        }

        /// <summary>
        /// Adds the level first and then each ancestor, so the list runs from the current level up
        /// to the root. For unit → city → root it holds [unit, city, root].
        /// </summary>
        private void MontaNiveisNavegacao(Nivel nivel)
        {
            if (nivel.Pai != null)
            {
                ((Home)page).NiveisNavegacao.Add(nivel);                

                MontaNiveisNavegacao(nivel.Pai);
            }
            else
            {
                ((Home)page).NiveisNavegacao.Add(nivel);
            }
        }

        /// <summary>
        /// Jumps back to the nearest lower page whose StyleId equals the target level type. It
        /// scans from the page just below the top downward, removes each page that does not match,
        /// then pops the top page once a match is found. For example, with a stack [root, regiao,
        /// cidade, unidade] and target "regiao", cidade is removed, then unidade is popped, which
        /// leaves [root, regiao].
        /// </summary>
        public async void IrParaNivel(Nivel nivel, List<Nivel> niveisNavegacao)
        {            
            for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--)
            {
                string id = Navigation.NavigationStack[i].StyleId;

                if (!id.Equals(nivel.Tipo))
                {
                    // Removing index i leaves the lower indices unchanged, so the downward loop
                    // stays valid while pages are removed.
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                }
                else
                {
                    await Navigation.PopAsync();
                    break;
                }
            }
        }

        /// <summary>
        /// Above unit level it asks the server to break the level down by unit using the "tme"
        /// indicator. At unit or section level it asks for the list of tickets in that unit or
        /// section instead. An empty reply list gives an alert in place of navigation.
        /// </summary>
        public async void ResumoUnidades(Nivel nivel)
        {            
            if (nivel.Tipo != NivelEnum.Unidade && nivel.Tipo != NivelEnum.Secao)
            {
                // A null filter counts as allowing units. When a filter exists and excludes units,
                // nothing is sent and no feedback is shown.
                if (Utilidades.Filtro == null || Utilidades.Filtro.Unidade)
                {
                    Action<string> onSuccess = (string result) =>
                    {
                        try
                        {
                            Extratificar extratificar = JsonConvert.DeserializeObject<Extratificar>(result);

                            // Only a non-empty list opens the summary page. A null or empty list
                            // gives the "no records" alert.
                            if (extratificar.Response.Lista != null && extratificar.Response.Lista.Count > 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.PushAsync(new ResumoUnidades(extratificar, nivel));
                                });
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
                        catch (Exception)
                        {
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Title = "",
                                Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                                OkText = "Fechar"
                            });
                        }
                    };


                    // The level's own type and id are sent, and "unidade" is requested as the
                    // breakdown level.
                    JObject mensagem = new JObject(
                        new JProperty("tipo", "extratificar"),
                        new JProperty("nivelAtual", nivel.Tipo),
                        new JProperty("nivelExtratificacao", "unidade"),
                        new JProperty("idPesquisa", nivel.Id),
                        new JProperty("indicador", "tme")
                    );

                    await MensagemWebsocket(mensagem, onSuccess);
                }
            }  
            else
            {
                Action<string> onSuccess = (string result) =>
                {
                    try
                    {
                        // Any parse or access failure in this callback, including a missing
                        // Response, ends in the connection alert.
                        ListagemSenha listagemSenha = JsonConvert.DeserializeObject<ListagemSenha>(result);

                        if (listagemSenha.Response.Lista != null && listagemSenha.Response.Lista.Count > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Navigation.PushAsync(new ListagemSenhas(listagemSenha, nivel));
                            });
                        }
                        else
                        {
                            // Picks the ending of the alert text: "unidade." for a unit and
                            // "seção." for any other type that reaches this branch, which here
                            // means a section.
                            string nivelString = "";
                            if (nivel.Tipo == "unidade")
                            {
                                nivelString = "unidade.";
                            }
                            else
                            {
                                nivelString = "seção.";
                            }

                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Message = "Não há senhas em espera nesta " + nivelString,
                                OkText = "Fechar"
                            });
                        }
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
                };

                JObject mensagem;

                // A unit sends its own id with id_secao 0. A section sends its parent id as
                // id_unidade and its own id as id_secao.
                if(nivel.Tipo == "unidade")
                {
                    mensagem = new JObject(
                        new JProperty("tipo", "listagemSenha"),
                        new JProperty("id_unidade", nivel.Id),
                        new JProperty("id_secao", 0)
                    );
                }
                else
                {
                    mensagem = new JObject(
                        new JProperty("tipo", "listagemSenha"),
                        new JProperty("id_unidade", nivel.IdPai),
                        new JProperty("id_secao", nivel.Id)
                    );
                }                

                await MensagemWebsocket(mensagem, onSuccess);
            }
        }

        /// <summary>
        /// Returns the app to the root level. It fetches the root status first and then replaces
        /// the whole main page, which discards the navigation stack.
        /// </summary>
        public Command HomeCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (Utilidades.ValidaUltimoToque())
                    {
                        // Stamps the touch time only after the ValidaUltimoToque check passes, so
                        // repeated taps inside its window are ignored.
                        Utilidades.LastTouch = DateTime.Now;

                        try
                        {
                            Action<string> onSuccess = (string result) =>
                            {
                                // Deserializing in the callback and in the local catch only cover
                                // the reply itself. The outer catch only covers building and
                                // sending the request.
                                Situacao situacao = JsonConvert.DeserializeObject<Situacao>(result);

                                // Clears the saved last screen, so a later restore starts from
                                // root rather than from the screen being left.
                                Utilidades.RemovePropriedade("UltimaTela");

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The new root page gets no parent and false, so it does not
                                    // try to restore the screen just cleared.
                                    NavigationPage nav = new NavigationPage(new Home(situacao, Utilidades.NivelRoot, null, false))
                                    {
                                        BarBackgroundColor = Color.FromHex("#1a5f89"),
                                        BarTextColor = Color.White
                                    };
                                    // Replacing MainPage drops every page on the old stack, not
                                    // just the current one.
                                    Application.Current.MainPage = nav;
                                });
                            };
                            JObject mensagem = new JObject(
                                new JProperty("tipo", "situacao"),
                                new JProperty("nivel", Utilidades.NivelRoot.Tipo),
                                new JProperty("idPesquisa", Utilidades.NivelRoot.Id)
                            );

                            await MensagemWebsocket(mensagem, onSuccess);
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

        /// <summary>
        /// Manual refresh without the spinner. Atualizar stamps LastTouch itself.
        /// </summary>
        public Command AtualizarCommand
        {
            get
            {
                return new Command(() =>
                {
                    if (Utilidades.ValidaUltimoToque())
                    {
                        Atualizar();
                    }
                });
            }
        }

        public Command AtualizarListaCommand
        {
            get
            {
                // Turns on the pull-to-refresh spinner. The reply callback turns it off again,
                // as does Atualizar's catch when the request cannot be built.
                return new Command(() =>
                {
                    if (Utilidades.ValidaUltimoToque())
                    {
                        IsOcupado = true;
                        Atualizar();
                    }
                });
            }
        }

        /// <summary>
        /// Requests the "situacao" status for this level. The reply callback records the time,
        /// replaces the situacao field and redraws the page on the main thread. Every error path
        /// clears IsOcupado and shows the connection alert.
        /// </summary>
        private async void Atualizar()
        {
            try
            {
                Utilidades.LastTouch = DateTime.Now;

                Action<string> onSuccess = (string result) =>
                {
                    try
                    {
                        AtualizadoEm = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

                        // Storing the reply in the field is what later lets
                        // ChamadaTelefonicaCommand see its Telefone and NomeResponsavel.
                        situacao = JsonConvert.DeserializeObject<Situacao>(result);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((Home)page).MontarTela(situacao);
                        });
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
                    finally
                    {
                        // Runs on both success and parse failure, so the pull-to-refresh spinner
                        // always stops once a reply arrives.
                        IsOcupado = false;
                    }
                };


                JObject mensagem = new JObject(
                    new JProperty("tipo", "situacao"),
                    new JProperty("nivel", nivel.Tipo),
                    new JProperty("idPesquisa", nivel.Id)
                );

                // A section also needs its unit id. It is taken from the looked-up level,
                // preferring IdPaiAnterior over IdPai.
                if (nivel.Tipo.Equals("secao"))
                {
                    var unidade = Utilidades.BuscaNivel((int)nivel.Id, "secao", nivel.IdPai);

                    // For example, IdPaiAnterior 12 with IdPai 30 sends idUnidade 12, and a null
                    // IdPaiAnterior sends 30. If both are null, the cast throws and the catch
                    // below shows the alert.
                    int idPai = (int)(unidade.IdPaiAnterior != null ? unidade.IdPaiAnterior : unidade.IdPai);

                    mensagem.Add(new JProperty("idUnidade", idPai));
                }

                await MensagemWebsocket(mensagem, onSuccess);
            }
            catch (Exception)
            {
                // Covers failures before any reply, such as a missing level from BuscaNivel, so
                // the spinner is not left on.
                IsOcupado = false;
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = "",
                    Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                    OkText = "Fechar"
                });
            }
        }

        /// <summary>
        /// No touch throttle here, unlike most other commands.
        /// </summary>
        public Command FiltrarCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await page.Navigation.PushAsync(new Filtro(nivel));
                });
            }
        }

        public Command ChamadaTelefonicaCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Before the first reply, situacao.Response is null and the list opens
                    // without the level's own number.
                    await page.Navigation.PushAsync(new Telefones(nivel.Nome, nivel.Tipo, (int)nivel.Id, situacao.Response?.Telefone, situacao.Response?.NomeResponsavel));
                });
            }
        }

        /// <summary>
        /// Opens the breakdown of one indicator for this level. It first rejects indicator and
        /// level pairs that cannot be broken down, then checks that a lower level exists, then
        /// sends an "extratificar" request. A non-empty reply rebuilds the level's children for
        /// unit and section pages and pushes Detalhes.
        /// </summary>
        public Command<Informacao> ExtratificarCommand
        {
            get
            {
                return new Command<Informacao>(async (informacao) =>
                {
                    if (Utilidades.ValidaUltimoToque())
                    {
                        Utilidades.LastTouch = DateTime.Now;

                        try
                        {
                            // At unit level these six indicators have no breakdown, so an alert is
                            // shown and nothing is sent.
                            if (nivel.Tipo.Equals(NivelEnum.Unidade))
                            {
                                if (informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.TotalSenhasCongeladas ||
                                    informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.SenhasDescongeladas ||
                                    informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.MaxCongelamento ||
                                    informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.Tmc ||
                                    informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.TmaEfetivo ||
                                    informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.TmeEfetivo)
                                {
                                    UserDialogs.Instance.Alert(new AlertConfig
                                    {
                                        Message = "Neste nível não é possível detalhar por este indicador.",
                                        OkText = "Fechar"
                                    });

                                    return;
                                }
                            }

                            // At section level waiting time and queue size have no breakdown.
                            if (nivel.Tipo.Equals(NivelEnum.Secao))
                            {
                                if (informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.EsperaReal ||
                                    informacao.TipoInformacao == ZendeVik.Enum.TipoInformacaoEnum.SenhasNaFila)
                                {
                                    UserDialogs.Instance.Alert(new AlertConfig
                                    {
                                        Message = "Neste nível não é possível detalhar por este indicador.",
                                        OkText = "Fechar"
                                    });

                                    return;
                                }
                            }

                            // The breakdown is allowed when the level already has children, or
                            // when it is a unit or section, whose children come from the reply
                            // itself. Any other childless level gets the permission notice.
                            if (nivel.Filhos.Count > 0 ||
                                nivel.Tipo.Equals(NivelEnum.Unidade) ||
                                nivel.Tipo.Equals(NivelEnum.Secao))
                            {
                                Action<string> onSuccess = (string result) =>
                                {
                                    try
                                    {
                                        Extratificar extratificar = JsonConvert.DeserializeObject<Extratificar>(result);

                                        if (extratificar.Response.Lista != null && extratificar.Response.Lista.Count > 0)
                                        {
                                            // For a unit, the reply replaces the children with
                                            // sections whose parent is this unit. For a section,
                                            // it replaces them with attendants. Other levels keep
                                            // their existing children.
                                            if (nivel.Tipo.Equals(NivelEnum.Unidade))
                                            {
                                                nivel.Filhos.Clear();

                                                foreach (ExtratificarResponseItem item in extratificar.Response.Lista)
                                                {
                                                    nivel.Filhos.Add(new Nivel(NivelEnum.Secao, item.Id, item.Nome, nivel.Id));
                                                }
                                            }

                                            if (nivel.Tipo.Equals(NivelEnum.Secao))
                                            {
                                                nivel.Filhos.Clear();

                                                foreach (ExtratificarResponseItem item in extratificar.Response.Lista)
                                                {
                                                    nivel.Filhos.Add(new Nivel(NivelEnum.Atendente, item.Id, item.Nome, nivel.Id));
                                                }
                                            }

                                            // Detalhes receives the same nivel object, with the
                                            // children that were just rebuilt.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                page.Navigation.PushAsync(new Detalhes(extratificar, nivel, informacao));
                                            });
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
                                    catch (Exception)
                                    {
                                        UserDialogs.Instance.Alert(new AlertConfig
                                        {
                                            Title = "",
                                            Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                                            OkText = "Fechar"
                                        });
                                    }
                                };

                                JObject mensagem;

                                // The breakdown target is the next level below. For the six upper
                                // types it comes from Utilidades.VerificaNivelAbaixo; a unit
                                // breaks down into sections and a section into attendants. Any
                                // other type keeps the initial value.
                                string detalhar = "";
                                if (nivel.Tipo.Equals(NivelEnum.Empresa))
                                {
                                    detalhar = Utilidades.VerificaNivelAbaixo(NivelEnum.Empresa);
                                }
                                else if(nivel.Tipo.Equals(NivelEnum.Pais))
                                {
                                    detalhar = Utilidades.VerificaNivelAbaixo(NivelEnum.Pais);
                                }
                                else if (nivel.Tipo.Equals(NivelEnum.Regiao))
                                {
                                    detalhar = Utilidades.VerificaNivelAbaixo(NivelEnum.Regiao);
                                }
                                else if (nivel.Tipo.Equals(NivelEnum.Estado))
                                {
                                    detalhar = Utilidades.VerificaNivelAbaixo(NivelEnum.Estado);
                                }                             
                                else if (nivel.Tipo.Equals(NivelEnum.Regional))
                                {
                                    detalhar = Utilidades.VerificaNivelAbaixo(NivelEnum.Regional);
                                }
                                else if (nivel.Tipo.Equals(NivelEnum.Cidade))
                                {
                                    detalhar = Utilidades.VerificaNivelAbaixo(NivelEnum.Cidade);
                                }
                                else if (nivel.Tipo.Equals(NivelEnum.Unidade))
                                {
                                    detalhar = NivelEnum.Secao;
                                }
                                else if (nivel.Tipo.Equals(NivelEnum.Secao))
                                {
                                    detalhar = NivelEnum.Atendente;
                                }

                                mensagem = new JObject(
                                    new JProperty("tipo", "extratificar"),
                                    new JProperty("nivelAtual", nivel.Tipo),
                                    new JProperty("nivelExtratificacao", detalhar),
                                    new JProperty("idPesquisa", nivel.Id),
                                    new JProperty("indicador", informacao.IndicadorWebsocket)
                                );

                                // Same unit-id rule as Atualizar, but read straight from this
                                // page's level instead of a BuscaNivel lookup.
                                if (nivel.Tipo.Equals(NivelEnum.Secao))
                                {
                                    int idPai = (int)(nivel.IdPaiAnterior != null ? nivel.IdPaiAnterior : nivel.IdPai);

                                    mensagem.Add(new JProperty("idUnidade", idPai));
                                }

                                await MensagemWebsocket(mensagem, onSuccess);
                            }
                            else
                            {
                                UserDialogs.Instance.Alert(new AlertConfig
                                {
                                    Title = "Aviso",
                                    Message = "Você não tem permissão para detalhar este nível.",
                                    OkText = "Fechar"
                                });
                            }                       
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

        public Command TrocarPerfilCommand
        {
            get
            {
                return new Command(() =>
                {
                    if (Utilidades.ValidaUltimoToque())
                    {
                        // Checks the touch throttle but does not stamp LastTouch, and the push is
                        // not awaited.
                        page.Navigation.PushAsync(new TrocarPerfil());
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds the shared indicator list with 23 entries. Each entry's enabled flag and
        /// position come from the stored application properties when present, and otherwise from
        /// the defaults given here. The list is then sorted by position.
        /// </summary>
        public void InicializaInformacoes()
        {
            // A new collection replaces the shared one, so anything still holding the previous
            // instance keeps the old items.
            Utilidades.Informacoes = new ObservableCollection<Informacao>();

            // Default positions run from 0 to 22 in the order of these calls. The default enabled
            // flag comes from Utilidades.Parametros, or is true when no Parametros are loaded. The
            // fourth argument marks indicators whose alert applies below target.
            AdicionaPropriedade(TipoInformacaoEnum.AtendimentoReal, Utilidades.LabelsIndicadores.AtendimentoReal, TipoConteudoEnum.Tempo, false, "atendimentoReal", 0, Utilidades.Parametros == null ? true : Utilidades.Parametros.AtendimentoReal);
            AdicionaPropriedade(TipoInformacaoEnum.Atendimentos, Utilidades.LabelsIndicadores.Atendimentos, TipoConteudoEnum.Quantidade, true, "atendimentos", 1, Utilidades.Parametros == null ? true : Utilidades.Parametros.Atendimentos);
            AdicionaPropriedade(TipoInformacaoEnum.EmAtendimento, Utilidades.LabelsIndicadores.EmAtendimento, TipoConteudoEnum.Quantidade, true, "emAtendimento", 2, Utilidades.Parametros == null ? true : Utilidades.Parametros.EmAtendimento);
            AdicionaPropriedade(TipoInformacaoEnum.EsperaReal, Utilidades.LabelsIndicadores.EsperaReal, TipoConteudoEnum.Tempo, false, "esperaReal", 3, Utilidades.Parametros == null ? true : Utilidades.Parametros.EsperaReal);
            AdicionaPropriedade(TipoInformacaoEnum.SenhasNaFila, Utilidades.LabelsIndicadores.SenhasFila, TipoConteudoEnum.Quantidade, false, "senhasNaFila", 4, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasFila);
            AdicionaPropriedade(TipoInformacaoEnum.GuichesSuspensos, Utilidades.LabelsIndicadores.GuichesSusp, TipoConteudoEnum.Quantidade, false, "guichesSuspensos", 5, Utilidades.Parametros == null ? true : Utilidades.Parametros.GuichesSusp);
            AdicionaPropriedade(TipoInformacaoEnum.Tma, Utilidades.LabelsIndicadores.Tma, TipoConteudoEnum.Tempo, false, "tma", 6, Utilidades.Parametros == null ? true : Utilidades.Parametros.Tma);
            AdicionaPropriedade(TipoInformacaoEnum.GuichesAtendendo, Utilidades.LabelsIndicadores.SenhasEmAt, TipoConteudoEnum.Quantidade, true, "guichesAtendendo", 7, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasEmAt);
            AdicionaPropriedade(TipoInformacaoEnum.GuichesLogados, Utilidades.LabelsIndicadores.GuichesLogados, TipoConteudoEnum.Quantidade, true, "guichesLogados", 8, Utilidades.Parametros == null ? true : Utilidades.Parametros.GuichesLogado);
            AdicionaPropriedade(TipoInformacaoEnum.MaxCongelamento, Utilidades.LabelsIndicadores.TMaxCong, TipoConteudoEnum.Tempo, false, "maxCongelamento", 9, Utilidades.Parametros == null ? true : Utilidades.Parametros.MaxCong);
            AdicionaPropriedade(TipoInformacaoEnum.SenhasAtendidas, Utilidades.LabelsIndicadores.SenhasAtendidas, TipoConteudoEnum.Quantidade, true, "senhasAtendidas", 10, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasAtendidas);
            AdicionaPropriedade(TipoInformacaoEnum.SenhasCanceladas, Utilidades.LabelsIndicadores.SenhasCanceladas, TipoConteudoEnum.Quantidade, false, "senhasCanceladas", 11, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasCanceladas);
            AdicionaPropriedade(TipoInformacaoEnum.TotalSenhasCongeladas, Utilidades.LabelsIndicadores.SenhasCongeladas, TipoConteudoEnum.Quantidade, false, "totalSenhasCongeladas", 12, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasCongeladas);
            AdicionaPropriedade(TipoInformacaoEnum.SenhasDescongeladas, Utilidades.LabelsIndicadores.SenhasDescongeladas, TipoConteudoEnum.Quantidade, true, "senhasDescongeladas", 13, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasDescong);
            AdicionaPropriedade(TipoInformacaoEnum.Tmc, Utilidades.LabelsIndicadores.TMedCong, TipoConteudoEnum.Tempo, false, "tmc", 14, Utilidades.Parametros == null ? true : Utilidades.Parametros.Tmc);
            AdicionaPropriedade(TipoInformacaoEnum.Tme, Utilidades.LabelsIndicadores.TMedEspera, TipoConteudoEnum.Tempo, false, "tme", 15, Utilidades.Parametros == null ? true : Utilidades.Parametros.Tme);
            AdicionaPropriedade(TipoInformacaoEnum.Tmpe, Utilidades.LabelsIndicadores.Tmp, TipoConteudoEnum.Tempo, false, "tmpe", 16, Utilidades.Parametros == null ? true : Utilidades.Parametros.Tmp);
            AdicionaPropriedade(TipoInformacaoEnum.SenhasNaoAtendidas, Utilidades.LabelsIndicadores.SenhasNaoAtendidas, TipoConteudoEnum.Quantidade, false, "senhasNaoAtendidas", 17, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasNaoAtendidas);
            AdicionaPropriedade(TipoInformacaoEnum.SenhasFinalizadas, Utilidades.LabelsIndicadores.SenhasFinalizadas, TipoConteudoEnum.Quantidade, true, "senhasFinalizadas", 18, Utilidades.Parametros == null ? true : Utilidades.Parametros.SenhasFinalizadas);
            AdicionaPropriedade(TipoInformacaoEnum.ClientesAtendidos, Utilidades.LabelsIndicadores.ClientesAtendidos, TipoConteudoEnum.Quantidade, true, "clientesAtendidos", 19, Utilidades.Parametros == null ? true : Utilidades.Parametros.ClientesAtendidos);
            AdicionaPropriedade(TipoInformacaoEnum.TmaReal, Utilidades.LabelsIndicadores.TmaReal, TipoConteudoEnum.Tempo, false, "tmaReal", 20, Utilidades.Parametros == null ? true : Utilidades.Parametros.TmaReal);
            AdicionaPropriedade(TipoInformacaoEnum.TmaEfetivo, Utilidades.LabelsIndicadores.TmaEfetivo, TipoConteudoEnum.Tempo, false, "tmaEfetivo", 21, Utilidades.Parametros == null ? true : Utilidades.Parametros.TmaEfetivo);
            AdicionaPropriedade(TipoInformacaoEnum.TmeEfetivo, Utilidades.LabelsIndicadores.TmeEfetivo, TipoConteudoEnum.Tempo, false, "tmeEfetivo", 22, Utilidades.Parametros == null ? true : Utilidades.Parametros.TmeEfetivo);

            // Orders by the stored position, so an indicator the user moved shows at its saved
            // place rather than at its default.
            Utilidades.Informacoes = new ObservableCollection<Informacao>(Utilidades.Informacoes.OrderBy(x => x.Ordem).ToList());                       

            Utilidades.AtualizaOrdemInformacoes();
            
        }

        /// <summary>
        /// Stored values win over defaults: the enabled flag, kept under the indicator's name, and
        /// the position, kept under "Ordem" plus that name, are only written when missing. For
        /// example, the first run stores Tma = Parametros.Tma and OrdemTma = 6; after the user
        /// moves Tma to 2, later runs keep 2.
        /// </summary>
        private void AdicionaPropriedade(TipoInformacaoEnum tipoInformacao, string descricao, ZendeVik.Enum.TipoConteudoEnum tipoConteudo, bool alertaAbaixoMeta, string indicadorWebsocket, int posicao, bool habilitado)
        {

            if (!Application.Current.Properties.ContainsKey(tipoInformacao.ToString()))
            {
                Application.Current.Properties.Add(tipoInformacao.ToString(), habilitado);
            }

            if (!Application.Current.Properties.ContainsKey("Ordem" + tipoInformacao.ToString()))
            {
                Application.Current.Properties.Add("Ordem" + tipoInformacao.ToString(), posicao);
            }
            
            // Reads back with (bool) and (int) casts, so the stored values under these keys must
            // have exactly those types or the unboxing throws.
            Utilidades.Informacoes.Add(new Model.Informacao(tipoInformacao, descricao, (bool)Application.Current.Properties[tipoInformacao.ToString()], (int)Application.Current.Properties["Ordem" + tipoInformacao.ToString()], tipoConteudo, alertaAbaixoMeta, indicadorWebsocket));
        }
    }
}
