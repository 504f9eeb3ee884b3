/*
 * Shows a dashboard page for one level (Nivel): a breadcrumb of the navigation levels and a grid
 * of indicator cards, two per row. The constructor sets up the toolbar and title, binds a
 * HomeViewModel that gets this page, and builds the breadcrumb from NiveisNavegacao. Each time
 * MontarTela runs, Montar rebuilds the cards on the main thread from Utilidades.Informacoes and
 * the values in situacao.Response. Which cards are shown, their grid position and their goal are
 * read from Application.Current.Properties. Utilidades.TelaMontada is false from construction
 * until a build finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MultiGestureViewPlugin;
using ZendeVik.Enum;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.ViewModel;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {

        /// <summary>
        /// Levels shown in the breadcrumb. Click handlers index into this list by each button's
        /// StyleId and pass the whole list to the view model.
        /// </summary>
        public List<Nivel> NiveisNavegacao = new List<Nivel>();
        /// <summary>
        /// Number of cards added in the current build. AdicionaCard uses it to decide when the grid
        /// needs another row.
        /// </summary>
        private int qtdCards;
        private Nivel nivel;
        /// <summary>
        /// Number of indicators skipped in the current build, either hidden or excluded for a
        /// seção. Both position lookups subtract it from the stored order, so later cards move up
        /// to fill the gaps.
        /// </summary>
        private int qtdCardsRemovidos = 0;

        public Home(Situacao situacao, Nivel nivel, Nivel nivelPai = null, bool verificaUltimaPagina = false)
        {
            InitializeComponent();

            // Define que o título do botão de voltar será vazio em todas as telas após essa
            NavigationPage.SetBackButtonTitle(this, "");

            // Se a plataforma for android, o botão de trocar perfil terá o ícone de trocar perfil
            if (Device.RuntimePlatform.Equals("Android"))
            {
                ToolbarItemTrocarPerfil.Icon = "trocar.png";
            }

            // Se o usuário não tem perfis, remove o botão de trocar perfil
            if (Utilidades.Perfis == null || Utilidades.Perfis.Count == 0)
            {
                // Clear removes every toolbar item, not only the profile-switch button.
                ToolbarItems.Clear();
            }

            // Stays false until Montar has filled the grid and scrolled the breadcrumb.
            Utilidades.TelaMontada = false;

            this.nivel = nivel;
            Title = nivel.Nome;
            // The level type is also what Montar and BuscaMeta test, for example against "secao".
            StyleId = nivel.Tipo;
            // The view model must be set before the breadcrumb is built, because the breadcrumb
            // click handlers and Extratificar cast BindingContext to HomeViewModel.
            BindingContext = new HomeViewModel(this, situacao, nivel, nivelPai, verificaUltimaPagina);


            MontaNavegacao();
        }

        /// <summary>
        /// Monta a tela da navegação
        /// </summary>
        private void MontaNavegacao()
        {
            int s = 0;

            // Walks the list backwards, so the last level is placed leftmost and index 0 ends up
            // rightmost, drawn bold and in a medium font. A level is shown when there is no
            // filter, when its type is active, or when it is the root type.
            for (int i = NiveisNavegacao.Count - 1; i >= 0; i--)
            {
                if (Utilidades.Filtro == null || Utilidades.VerificaNivelAtivo(NiveisNavegacao[i].Tipo) || NiveisNavegacao[i].Tipo.Equals(Utilidades.NivelRoot.Tipo))
                {
                    // A "/" separator goes before each shown button except the one for the last
                    // list index.
                    if (i != NiveisNavegacao.Count - 1)
                    {
                        Label traco = new Label()
                        {
                            Text = "/",
                            TextColor = Color.White,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                            VerticalTextAlignment = TextAlignment.Center,
                        };

                        StackLayoutBreadcrumb.Children.Add(traco);
                    }

                    Button btn = new Button();
                    // Index 0 gets the larger bold style; every other level uses the small font.
                    if (i == 0)
                    {
                        btn = new Button()
                        {
                            StyleId = i.ToString(),
                            ClassId = s.ToString(),
                            Text = NiveisNavegacao[i].Nome,
                            TextColor = Color.White,
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                            FontAttributes = FontAttributes.Bold,
                            BackgroundColor = Color.FromHex("#1a5f89"),
                            Margin = 0
                        };
                    }
                    else
                    {
                        btn = new Button()
                        {
                            StyleId = i.ToString(),
                            ClassId = s.ToString(),
                            Text = NiveisNavegacao[i].Nome,
                            TextColor = Color.White,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                            BackgroundColor = Color.FromHex("#1a5f89"),
                            Margin = 0
                        };
                    }
                    // StyleId keeps the list index for the lookup, and ClassId keeps the display
                    // position s. These differ once some levels are filtered out.
                    s++;

                    // The lambda captures s itself rather than its value at this point, so it
                    // reads the final count. For example, with three levels all shown, the buttons
                    // get ClassId 2 (index 0), 1 and 0, and s ends at 3. Only ClassId 2 opens the
                    // unit summary; the others navigate to their level.
                    btn.Clicked += (sender, e) =>
                    {
                        Button button = (Button)sender;
                        // Se não é última posição, navega
                        // s holds the number of buttons shown once the loop has ended.
                        if (int.Parse(button.ClassId) != (s - 1))
                        {
                            ((HomeViewModel)BindingContext).IrParaNivel(NiveisNavegacao[int.Parse(button.StyleId)], NiveisNavegacao);
                        }
                        else // Se é última posição, mostra resumo das unidades
                        {
                            Nivel nivelBtn = NiveisNavegacao[int.Parse(button.StyleId)];
                            ((HomeViewModel)BindingContext).ResumoUnidades(nivelBtn);
                        }
                    };

                    StackLayoutBreadcrumb.Children.Add(btn);
                }
            }
        }

        public async void MontarTela(Situacao situacao)
        {
            try
            {
                // The loading overlay covers the rebuild. It is hidden on both the success path
                // and the failure path.
                UserDialogs.Instance.ShowLoading("Por favor, aguarde...");
                await Montar(situacao);
                UserDialogs.Instance.HideLoading();
            }
            catch(Exception e)
            {
                UserDialogs.Instance.HideLoading();
                // Any exception raised while building the cards ends up here as an alert, because
                // MontarTela is async void and its caller cannot observe the failure.
                UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig()
                {
                    Title = "Erro",
                    Message = "Erro ao montar a tela: " + e.Message,
                    OkText = "Fechar"
                });
            }
        }

        private Task Montar(Situacao situacao)
        {
            // The returned task completes once the cards are built on the main thread, and
            // carries any failure in building them.
            Task task = Task.Run(() =>
            {
                return Device.InvokeOnMainThreadAsync(() => 
                {
                    // Both counters and the grid are reset so that a rebuild starts from an empty
                    // layout. Row creation and order shifting depend on these counters starting at
                    // zero.
                    qtdCards = 0;
                    qtdCardsRemovidos = 0;
                    GridInformacoes.Children.Clear();
                    GridInformacoes.RowDefinitions.Clear();
                    // The cards' long-press subscriptions go with them; each new card subscribes
                    // again.
                    MessagingCenter.Unsubscribe<string>(this, "iOSCardLongPress");

                    // A card is shown only when its setting, keyed by the indicator type name, is
                    // the boolean true. Otherwise it counts as removed, which shifts the position
                    // of later cards.
                    foreach (Informacao informacao in Utilidades.Informacoes)
                    {
                        // Se o card é visualizado
                        if (Utilidades.BuscaPropriedade(informacao.TipoInformacao.ToString()) != null
                             && Utilidades.BuscaPropriedade(informacao.TipoInformacao.ToString()).Equals(true))
                        {
                            // Se o nivel for seção, remove os indicadores que não devem aparecer
                            if (nivel.Tipo.Equals("secao"))
                            {
                                // At seção level these time and ticket indicators are never shown.
                                // They also count as removed, so the cards after them close the
                                // gap.
                                if (informacao.TipoInformacao == TipoInformacaoEnum.SenhasFinalizadas || informacao.TipoInformacao == TipoInformacaoEnum.SenhasAtendidas
                                     || informacao.TipoInformacao == TipoInformacaoEnum.SenhasNaoAtendidas || informacao.TipoInformacao == TipoInformacaoEnum.Tmpe
                                     || informacao.TipoInformacao == TipoInformacaoEnum.MaxCongelamento || informacao.TipoInformacao == TipoInformacaoEnum.Tme
                                     || informacao.TipoInformacao == TipoInformacaoEnum.SenhasCanceladas || informacao.TipoInformacao == TipoInformacaoEnum.SenhasDescongeladas
                                     || informacao.TipoInformacao == TipoInformacaoEnum.TotalSenhasCongeladas || informacao.TipoInformacao == TipoInformacaoEnum.Tmc
                                     || informacao.TipoInformacao == TipoInformacaoEnum.TmaEfetivo || informacao.TipoInformacao == TipoInformacaoEnum.TmeEfetivo)
                                {
                                    qtdCardsRemovidos++;
                                    continue;
                                }
                            }

                            int conteudo = 0;

                            // An indicator type with no case here keeps conteudo at 0. Its card
                            // then shows zero and cannot be stratified.
                            switch (informacao.TipoInformacao)
                            {
                                case TipoInformacaoEnum.AtendimentoReal:
                                    conteudo = situacao.Response.AtendimentoReal;
                                    break;
                                case TipoInformacaoEnum.Atendimentos:
                                    conteudo = situacao.Response.Atendimentos;
                                    break;
                                case TipoInformacaoEnum.EmAtendimento:
                                    conteudo = situacao.Response.EmAtendimento;
                                    break;
                                case TipoInformacaoEnum.EsperaReal:
                                    conteudo = situacao.Response.EsperaReal;
                                    break;
                                case TipoInformacaoEnum.GuichesAtendendo:
                                    conteudo = situacao.Response.GuichesAtendendo;
                                    break;
                                case TipoInformacaoEnum.GuichesLogados:
                                    conteudo = situacao.Response.GuichesLogados;
                                    break;
                                case TipoInformacaoEnum.MaxCongelamento:
                                    conteudo = situacao.Response.MaxCongelamento;
                                    break;
                                case TipoInformacaoEnum.SenhasAtendidas:
                                    conteudo = situacao.Response.SenhasAtendidas;
                                    break;
                                case TipoInformacaoEnum.SenhasCanceladas:
                                    conteudo = situacao.Response.SenhasCanceladas;
                                    break;
                                case TipoInformacaoEnum.TotalSenhasCongeladas:
                                    conteudo = situacao.Response.TotalSenhasCongeladas;
                                    break;
                                case TipoInformacaoEnum.SenhasDescongeladas:
                                    conteudo = situacao.Response.SenhasDescongeladas;
                                    break;
                                case TipoInformacaoEnum.SenhasNaFila:
                                    conteudo = situacao.Response.SenhasNaFila;
                                    break;
                                case TipoInformacaoEnum.GuichesSuspensos:
                                    conteudo = situacao.Response.GuichesSuspensos;
                                    break;
                                case TipoInformacaoEnum.Tmc:
                                    conteudo = situacao.Response.Tmc;
                                    break;
                                case TipoInformacaoEnum.Tma:
                                    conteudo = situacao.Response.Tma;
                                    break;
                                case TipoInformacaoEnum.Tme:
                                    conteudo = situacao.Response.Tme;
                                    break;
                                case TipoInformacaoEnum.Tmpe:
                                    conteudo = situacao.Response.Tmpe;
                                    break;
                                case TipoInformacaoEnum.SenhasNaoAtendidas:
                                    conteudo = situacao.Response.SenhasNaoAtendidas;
                                    break;
                                case TipoInformacaoEnum.SenhasFinalizadas:
                                    conteudo = situacao.Response.SenhasFinalizadas;
                                    break;
                                case TipoInformacaoEnum.ClientesAtendidos:
                                    conteudo = situacao.Response.ClientesAtendidos;
                                    break;
                                case TipoInformacaoEnum.TmaReal:
                                    // TmaReal is fractional. Math.Round defaults to rounding
                                    // halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                                    conteudo = Convert.ToInt32(Math.Round(situacao.Response.TmaReal));
                                    break;
                                case TipoInformacaoEnum.TmaEfetivo:
                                    conteudo = situacao.Response.TmaEfetivo;
                                    break;
                                case TipoInformacaoEnum.TmeEfetivo:
                                    conteudo = situacao.Response.TmeEfetivo;
                                    break;
                            }

                            // The goal, grid row and grid column are all computed now. Row and
                            // column use qtdCardsRemovidos as it stands at this point in the loop.
                            AdicionaCard(informacao, conteudo, BuscaMeta(nivel, informacao),
                                         BuscaRowOrdem(informacao.TipoInformacao.ToString()), BuscaColumnOrdem(informacao.TipoInformacao.ToString()));
                        }
                        else
                        {
                            qtdCardsRemovidos += 1;
                        }
                    }

                    // Scrolls the breadcrumb to the end without animation so the current level is
                    // in view. The scroll is started but not awaited.
                    Breadcrumb.ScrollToAsync(StackLayoutBreadcrumb, ScrollToPosition.End, false);
                    Utilidades.TelaMontada = true;
                });
            });

            return task;
        }

        /// <summary>
        /// Verifica se uma determinada propriedade existe e retorna o seu valor
        /// </summary>
        /// <param name="propriedade">nome da propriedade</param>
        private bool BuscaPropriedade(string propriedade)
        {
            // Returns true only when the key exists and its stored value is true. The value is
            // cast directly, so it must be a bool.
            return Application.Current.Properties.ContainsKey(propriedade) && (bool)Application.Current.Properties[propriedade];
        }

        private int BuscaMeta(Nivel nivel, Informacao informacao)
        {
            // A per-level key (type plus Id, and the unit for a seção) takes precedence, but only
            // when its stored value is nonzero. Otherwise the type-wide default is used.
            string meta = Utilidades.ChaveMeta(nivel, informacao);
            // Builds the fallback key from "Meta", the level type with its first letter
            // upper-cased, and the indicator name. For example, type "secao" and indicator Tma
            // give "MetaSecaoTma". Tipo must not be empty, because its first character is read
            // directly.
            string metaDefault = "Meta" + char.ToUpper(nivel.Tipo[0]) + nivel.Tipo.Substring(1) + informacao.TipoInformacao.ToString();

            // Stored goals are unboxed as int, so they must have been saved as int.
            if (Application.Current.Properties.ContainsKey(meta) && ((int)Application.Current.Properties[meta]) != 0)
            {
                return (int)Application.Current.Properties[meta];
            }
            else if (Application.Current.Properties.ContainsKey(metaDefault))
            {
                // The default is returned even if it is 0. When neither key exists, the goal is 0.
                return (int)Application.Current.Properties[metaDefault];
            }

            return 0;
        }

        /// <summary>
        /// Método que monta e adiciona os cards
        /// </summary>
        /// <param name="informacao">Informação do card</param>
        /// <param name="conteudo">Conteúdo do card</param>
        /// <param name="meta">Meta</param>
        /// <param name="row">Linha da grid</param>
        /// <param name="column">Coluna da grid</param>
        private void AdicionaCard(Informacao informacao, int conteudo, int meta, int row, int column)
        {
            // The count is incremented before the row check, so the first card of each pair
            // triggers a new row.
            qtdCards++;

            // Pega a quantidade de linhas da grid que já foram criadas e verifica se é preciso criar uma nova
            if (qtdCards > (GridInformacoes.RowDefinitions.Count * 2))
            {
                // A row is added when the card count passes twice the row count. Card 1 (0 rows)
                // adds the first row, card 2 fits in it, and card 3 adds the second row. Every row
                // gets the same star weight, so rows share the height equally.
                GridInformacoes.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            }

            StackLayout stackLayout = new StackLayout();

            // The row and column come from the card's stored order, not from the order in which
            // cards are added.
            Grid.SetRow(stackLayout, row);
            Grid.SetColumn(stackLayout, column);

            // Se a plataforma for Android, implementa um TapGestureRecognizer e um LongPressGestureRecognizer
            // através do plugin MultiGestureViewPlugin
            if (Device.OS == TargetPlatform.Android)
            {
                var multiGestureView = new MultiGestureView();
                multiGestureView.Tapped += (s, e) =>
                {
                    // Tapping stratifies only an indicator above zero; zero or negative values
                    // show a message instead. conteudo is captured per card.
                    if (conteudo > 0)
                    {
                        Extratificar(informacao);
                    }else
                    {
                        UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig()
                        {
                            Message = "Não é possível extratificar um indicador zerado.",
                            OkText = "Fechar"
                        });
                    }
                };

                // On Android a long press asks for confirmation and then opens the goal editor for
                // this level and indicator on this page's navigation stack.
                multiGestureView.LongPressed += async (s, e) => 
                {
                    if (await UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                    {
                        Title = "Metas",
                        OkText = "Sim",
                        CancelText = "Não",
                        Message = "Deseja alterar as metas de " + informacao.Descricao + " do " + nivel.Titulo + " " + nivel.Nome + "?"
                    }) == true)
                    {
                        await Navigation.PushAsync(new EditarMetaEspecifica(nivel, informacao));
                    }
                };

                // On Android the card sits inside the gesture view, and the gesture view sits
                // inside the StackLayout that is placed in the grid.
                multiGestureView.Content = new CardInformacao(informacao, conteudo, meta, nivel);

                // Adiciona a view na stacklayout
                stackLayout.Children.Add(multiGestureView);

                // Adiciona a stacklayout na grid
                GridInformacoes.Children.Add(stackLayout);
            }else // Nas demais plataformas, usa um TapGestureRecognizer
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    if (conteudo > 0)
                    {
                        Extratificar(informacao);
                    }else
                    {
                        UserDialogs.Instance.Alert(new Acr.UserDialogs.AlertConfig()
                        {
                            Message = "Não é possível extratificar um indicador zerado.",
                            OkText = "Fechar"
                        });
                    }
                };
                // On the other platforms only a single tap is handled through a recognizer; long
                // press arrives as a message instead.
                tapGestureRecognizer.NumberOfTapsRequired = 1;

                stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

                // Adiciona o card na stacklayout
                stackLayout.Children.Add(new CardInformacao(informacao, conteudo, meta, nivel));

                // Adiciona a stacklayout na grid
                GridInformacoes.Children.Add(stackLayout);

                // Necessário para identificar o LongPress pois GestureRecognizer não funciona para ele em Xamarin.Forms
                MessagingCenter.Subscribe<string>(this, "iOSCardLongPress", async (descricao) =>
                {
                    // The shared AlertaAberto flag keeps a second confirmation from opening while
                    // one is already showing. It is set before the dialog and cleared after
                    // navigation.
                    if (!Utilidades.AlertaAberto)
                    {
                        // The message is expected to be "description|level name". Both parts are
                        // read by index, and a card responds only when both match its indicator
                        // description and this page's level name.
                        string[] descricaoCardLongPress = descricao.Split('|');
                        if (descricaoCardLongPress[0] == informacao.Descricao && descricaoCardLongPress[1] == nivel.Nome)
                        {
                            Utilidades.AlertaAberto = true;
                            if (await UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                            {
                                Title = "Metas",
                                OkText = "Sim",
                                CancelText = "Não",
                                Message = "Deseja alterar as metas de " + informacao.Descricao + " do " + nivel.Titulo + " " + nivel.Nome + "?"
                            }) == true)
                            {
                                // This path navigates through Application.Current.MainPage rather
                                // than this page's Navigation, unlike the Android long-press path.
                                await Application.Current.MainPage.Navigation.PushAsync(new EditarMetaEspecifica(nivel, informacao));
                            }
                            Utilidades.AlertaAberto = false;
                        }
                    }
                });
            }
        }

        private void Extratificar(Informacao informacao)
        {
            HomeViewModel homeViewModel = (HomeViewModel)this.BindingContext;
            // Runs the view model's stratify command with the tapped indicator as the parameter.
            homeViewModel.ExtratificarCommand.Execute(informacao);
        }

        /// <summary>
        /// Busca a ordem da linha da grid pela ordem do card
        /// </summary>
        /// <param name="propriedade">nome do indicador</param>
        private int BuscaRowOrdem(string propriedade)
        {
            // Card positions are stored under "Ordem" plus the indicator type name, as a
            // zero-based order across two columns.
            propriedade = "Ordem" + propriedade;

            if (Application.Current.Properties.ContainsKey(propriedade))
            {
                // The number of cards skipped so far in this build is subtracted from the stored
                // order. For example, order 7 with two skipped gives 5.
                int row = ((int)Application.Current.Properties[propriedade]) - qtdCardsRemovidos;

                // Each pair of orders shares a row, so the row is the adjusted order divided by
                // two: 5 maps to row 2. Adjusted orders from 0 to 23 give rows 0 to 11.
                if (row == 0 || row == 1)
                {
                    return 0;
                }
                else if (row == 2 || row == 3)
                {
                    return 1;
                }
                else if (row == 4 || row == 5)
                {
                    return 2;
                }
                else if (row == 6 || row == 7)
                {
                    return 3;
                }
                else if (row == 8 || row == 9)
                {
                    return 4;
                }
                else if (row == 10 || row == 11)
                {
                    return 5;
                }
                else if (row == 12 || row == 13)
                {
                    return 6;
                }
                else if (row == 14 || row == 15)
                {
                    return 7;
                }
                else if (row == 16 || row == 17)
                {
                    return 8;
                }
                else if (row == 18 || row == 19)
                {
                    return 9;
                }
                else if (row == 20 || row == 21)
                {
                    return 10;
                }
                else if (row == 22 || row == 23)
                {
                    return 11;
                }
            }

            // -1 is returned when no order is stored, or when the adjusted order is negative or
            // above 23.
            return -1;
        }

        /// <summary>
        /// Busca a ordem da coluna da grid pela ordem do card
        /// </summary>
        /// <param name="propriedade">nome do indicador</param>
        private int BuscaColumnOrdem(string propriedade)
        {
            propriedade = "Ordem" + propriedade;

            if (Application.Current.Properties.ContainsKey(propriedade))
            {
                // Uses the same adjusted order as BuscaRowOrdem, so the two methods agree on which
                // pair a card belongs to.
                int row = ((int)Application.Current.Properties[propriedade]) - qtdCardsRemovidos;

                // Odd adjusted orders go to the right column and even ones to the left, so 5 maps
                // to column 1. Together with BuscaRowOrdem, order 5 lands at row 2, column 1.
                if (row % 2 != 0)
                {
                    return 1;
                }

                return 0;
            }

            // -1 signals that no order is stored for this indicator.
            return -1;
        }
    }
}
