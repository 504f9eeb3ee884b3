/*
 * Drives a filter screen where the user walks down a hierarchy of levels. The chosen path is kept
 * in NiveisSelecionados, and the items available at the next level are kept in Niveis. The
 * constructor rebuilds the path from the starting level's parent chain and then loads the items of
 * the type below it. Tapping an item (SelecionarNivel) extends the path and reloads, while
 * ExcluirNivelCommand cuts the path back at a chosen entry. Items always come from the shared
 * Utilidades.ListaNos, filtered by the type in NivelAtual and a parent id, and each change to the
 * path makes the Filtro page recompute its list height.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.Enum;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    class FiltroViewModel : ViewModelBase
    {
        #region Propriedades
        /// <summary>
        /// The page this view model serves; the handlers below cast it to Filtro.
        /// </summary>
        Page Page { get; set; }

        /// <summary>
        /// The breadcrumb path, ordered root-first; each entry's IsLiberadoExclusaoFiltro tells
        /// whether it may be removed.
        /// </summary>
        public ObservableCollection<Nivel> NiveisSelecionados { get; set; }

        public ObservableCollection<Nivel> Niveis { get; set; }

        /// <summary>
        /// Type string of the level whose items Niveis lists; CarregaNiveis filters by it.
        /// </summary>
        public string NivelAtual
        {
            get { return GetValue<string>("NivelAtual"); }
            set { SetValue(value, "NivelAtual"); }
        }

        public string NivelAtualTitulo
        {
            get { return GetValue<string>("NivelAtualTitulo"); }
            set { SetValue(value, "NivelAtualTitulo"); }
        }

        /// <summary>
        /// The last chosen level; after a removal, its Id is the parent id used to reload the list.
        /// </summary>
        public Nivel NivelNavegar
        {
            get { return GetValue<Nivel>("NivelNavegar"); }
            set { SetValue(value, "NivelNavegar"); }
        }

        public bool IsSelecaoVisivel
        {
            get { return GetValue<bool>("IsSelecaoVisivel"); }
            set { SetValue(value, "IsSelecaoVisivel"); }
        }

        /// <summary>
        /// Becomes true once NavegaNivel has processed the topmost ancestor, so after that only
        /// levels of the root type stay locked against removal.
        /// </summary>
        bool PaisBloqueados { get; set; }
        #endregion

        #region Inicialização
        public FiltroViewModel(Page page, Nivel nivelInicial) : base(page)
        {
            // With a null page or a null start level nothing is set up, and the collections stay
            // null.
            if (page != null)
            {
                if (nivelInicial != null)
                {
                    Page = page;
                    NivelAtual = Utilidades.VerificaNivelAbaixo(nivelInicial.Tipo);
                    NivelNavegar = nivelInicial;
                    NivelAtualTitulo = "";
                    Niveis = new ObservableCollection<Nivel>();
                    NiveisSelecionados = new ObservableCollection<Nivel>();
                    // Subscribed before NavegaNivel fills the path, so each ancestor it adds
                    // triggers a height recalculation.
                    NiveisSelecionados.CollectionChanged += (sender, e) =>
                    {
                        ((Filtro)Page).RecalculaListHeight(NiveisSelecionados.Count);
                    };
                    Utilidades.NivelRoot.IsLiberadoExclusaoFiltro = false;
                    PaisBloqueados = false;
                    // Example: for a chain A > B > C with A topmost, the path becomes [A, B, C]
                    // with A locked and B and C removable, as long as B and C are not of the root
                    // type.
                    NavegaNivel(nivelInicial);

                    // A section has nothing below it to pick, so the list is hidden; for an
                    // attendant the list is shown but nothing is loaded.
                    if (nivelInicial.Tipo == NivelEnum.Secao)
                    {
                        IsSelecaoVisivel = false;
                    }
                    else
                    {
                        IsSelecaoVisivel = true;
                        if (!nivelInicial.Tipo.Equals(NivelEnum.Atendente))
                        {
                            CarregaNiveis((int)nivelInicial.Id);
                            NivelAtualTitulo = Utilidades.DescricaoNivelPlural(NivelAtual);
                        }
                    }
                }
            }
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Recalculates on every appearance, since the CollectionChanged handler only fires on
        /// later changes.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            ((Filtro)Page).RecalculaListHeight(NiveisSelecionados.Count);
        }
        #endregion

        #region Funções
        private void NavegaNivel(Nivel nivel)
        {
            // Recursing before acting handles and adds ancestors first, which gives a root-first
            // path; recursion stops at a parent without an Id.
            if (nivel.Pai != null && nivel.Pai.Id.HasValue) NavegaNivel(nivel.Pai);
            // The first level reached, the topmost, finds PaisBloqueados false and is locked; any
            // later level of the root type is locked as well.
            if (nivel.Tipo != Utilidades.NivelRoot.Tipo && PaisBloqueados) nivel.IsLiberadoExclusaoFiltro = true;
            else
            {
                nivel.IsLiberadoExclusaoFiltro = false;
                PaisBloqueados = true;
            }
            // Attendants get the flag but are never added to the path.
            if (!nivel.Tipo.Equals(NivelEnum.Atendente)) NiveisSelecionados.Add(nivel);
        }
        #endregion

        #region Commands
        public Command<Nivel> IrParaNivelCommand
        {
            // Each read builds a new Command that wraps IrParaNivel.
            get { return new Command<Nivel>((nivel) => { IrParaNivel(nivel); }); }
        }

        public Command<Nivel> ListagemSenhasCommand
        {
            get { return new Command<Nivel>(async (nivel) =>
            {
                Action<string> a = (result) =>
                {
                    // Any failure while parsing or reading the reply, including a null Response,
                    // ends in the connection alert.
                    try
                    {
                        ListagemSenha listagemSenha = JsonConvert.DeserializeObject<ListagemSenha>(result);
                        if (listagemSenha.Response.Lista != null && listagemSenha.Response.Lista.Count > 0)
                        {
                            // Navigation to the list page is marshalled onto the main thread.
                            Device.BeginInvokeOnMainThread(() => { Navigation.PushAsync(new ListagemSenhas(listagemSenha, nivel)); });
                        }
                        else
                        {
                            string m = "";
                            // Picks the noun that ends the alert from the level type.
                            if (nivel.Tipo == "unidade") m = "unidade."; else m = "seção.";
                            UserDialogs.Instance.Alert(new AlertConfig() { Message = "Não há senhas em espera nesta " + m, OkText = "Fechar" });
                        }
                        }
                    catch (Exception) { UserDialogs.Instance.Alert(new AlertConfig() { Title = "", Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.", OkText = "Fechar" }); }
                };

                JObject objMensagem;
                // For a unit, the unit id is sent with section 0; otherwise the level is treated
                // as a section, and its parent supplies the unit id.
                if (nivel.Tipo == "unidade")
                {
                    objMensagem = new JObject(new JProperty("tipo", "listagemSenha"), new JProperty("id_unidade", nivel.Id), new JProperty("id_secao", 0));
                }
                else
                {
                    objMensagem = new JObject(new JProperty("tipo", "listagemSenha"), new JProperty("id_unidade", nivel.IdPai), new JProperty("id_secao", nivel.Id));
                }
                await MensagemWebsocket(objMensagem, a, null, null);
            });
            }
        }

        /// <summary>
        /// Ação de selecionar um item da listagem
        /// </summary>
        public void SelecionarNivel(ItemTappedEventArgs e)
        {
            // The tapped item joins the path as a removable entry.
            Nivel itemSelecionado = (Nivel)e.Item;
            itemSelecionado.IsLiberadoExclusaoFiltro = true;
            NiveisSelecionados.Add(itemSelecionado);

            NivelNavegar = itemSelecionado;
            // Each branch sets NivelAtual to the type below the tapped one; a unit goes straight
            // to sections.
            if (itemSelecionado.Tipo.Equals(NivelEnum.Empresa))
            {
                NivelAtual = Utilidades.VerificaNivelAbaixo(NivelEnum.Empresa);
            }
            else if (itemSelecionado.Tipo.Equals(NivelEnum.Pais))
            {
                NivelAtual = Utilidades.VerificaNivelAbaixo(NivelEnum.Pais);
            }
            else if (itemSelecionado.Tipo.Equals(NivelEnum.Regiao))
            {
                NivelAtual = Utilidades.VerificaNivelAbaixo(NivelEnum.Regiao);
            }
            else if (itemSelecionado.Tipo.Equals(NivelEnum.Estado))
            {
                NivelAtual = Utilidades.VerificaNivelAbaixo(NivelEnum.Estado);
            }
            else if (itemSelecionado.Tipo.Equals(NivelEnum.Regional))
            {
                NivelAtual = Utilidades.VerificaNivelAbaixo(NivelEnum.Regional);
            }
            else if (itemSelecionado.Tipo.Equals(NivelEnum.Cidade))
            {
                NivelAtual = Utilidades.VerificaNivelAbaixo(NivelEnum.Cidade);
            }
            else if (itemSelecionado.Tipo.Equals(NivelEnum.Unidade))
            {
                NivelAtual = NivelEnum.Secao;
            }
            else
            {
                // Any other type, such as a section, has nothing below it to list, so the list is
                // emptied and hidden and nothing is loaded.
                Niveis.Clear();
                NivelAtualTitulo = "";
                IsSelecaoVisivel = false;
                return;
            }
            NivelAtualTitulo = Utilidades.DescricaoNivelPlural(NivelAtual);
            CarregaNiveis((int)itemSelecionado.Id);
        }

        /// <summary>
        /// Exlcui da lista de selecionados
        /// </summary>
        public Command<Nivel> ExcluirNivelCommand
        {
            get
            {
                return new Command<Nivel>((nivel) =>
                {
                    // Marks the first entry matching both Tipo and Id and every entry after it,
                    // since querExcluir never resets.
                    List<int> excluirIndexes = new List<int>();
                    bool querExcluir = false;

                    for (int i = 0; i < NiveisSelecionados.Count; i++)
                    {
                        if (NiveisSelecionados[i].Tipo.Equals(nivel.Tipo))
                        {
                            if (NiveisSelecionados[i].Id.Equals(nivel.Id))
                            {
                                querExcluir = true;
                            }
                        }
                        if (querExcluir)
                        {
                            excluirIndexes.Add(i);
                        }
                    }

                    // Removing from the highest index down keeps the remaining stored indexes
                    // valid.
                    for (int i = excluirIndexes.Count - 1; i >= 0; i--)
                    {
                        NiveisSelecionados.RemoveAt(excluirIndexes[i]);
                    }

                    // Example: with path [empresa, país, estado, cidade], removing estado leaves
                    // [empresa, país]; NivelNavegar becomes país and NivelAtual becomes the estado
                    // type, so the list shows the estados under that país.
                    if (NiveisSelecionados.Count > 0)
                    {
                        NivelNavegar = NiveisSelecionados[NiveisSelecionados.Count - 1];
                        NivelAtual = nivel.Tipo;
                        NivelAtualTitulo = Utilidades.DescricaoNivelPlural(NivelAtual);

                        if (NivelAtual.Equals(Utilidades.NivelRoot.Tipo))
                        {
                            IsSelecaoVisivel = false;
                        }
                        else
                        {
                            IsSelecaoVisivel = true;
                        }
                    }
                    // Runs even when the path is now empty, reusing whatever NivelNavegar was left
                    // from before.
                    CarregaNiveis((int)NivelNavegar.Id);
                });
            }
        }

        /// <summary>
        /// Adiciona os niveis de acordo com o tipo na tela
        /// </summary>
        private void CarregaNiveis(int idPai)
        {
            IsSelecaoVisivel = true;
            Niveis.Clear();
            foreach (var item in Utilidades.ListaNos)
            {
                // Keeps nodes of the current type under idPai; when Utilidades.Selecionados is
                // set, only the nodes that VerificaNivelSelecionado accepts are kept.
                if (item.Tipo.Equals(NivelAtual) && item.IdPai == idPai)
                {
                    if (Utilidades.Selecionados == null || Utilidades.VerificaNivelSelecionado(item))
                    {
                        Niveis.Add(item);
                    }
                }
            }
        }
        #endregion

        #region Commands

        public Command FecharCommand
        {
            // Closes the screen by popping it from the modal stack.
            get { return new Command(async () => { await Page.Navigation.PopModalAsync(); }); }
        }

        public Command FiltrarCommand
        {
            // Pushes the name search page onto the navigation stack.
            get { return new Command(async () => { await Page.Navigation.PushAsync(new PesquisaNome()); }); }
        }

        #endregion
    }
}
