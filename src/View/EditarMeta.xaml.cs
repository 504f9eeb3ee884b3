/*
 * Shows a page for editing the goal values of one Informacao item at each organizational level.
 * The constructor sets the view model, title, section header and level labels. On first
 * appearance, OnAppearing adds one input per level: a TimePicker for Tempo content or a numeric
 * Entry for Quantidade content. Each input is bound by name to the view model. OnAppearing then
 * removes the rows for levels above the current root level. Cancelar closes the page.
 */
using Plugin.Settings;
using ZendeVik.Enum;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.ViewModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarMeta : ContentPage
    {
        /// <summary>
        /// Copied from the item in the constructor and read only by OnAppearing. Any type other
        /// than Tempo or Quantidade adds no inputs.
        /// </summary>
        TipoConteudoEnum tipoConteudo;
        Informacao item;

        #region view
        public EditarMeta(Informacao item)
        {
            InitializeComponent();

            // The view model gets this page and the item. The bindings that OnAppearing creates
            // later resolve their paths against it.
            BindingContext = new EditarMetaViewModel(this, item);

            // An empty back title keeps the previous page's title off the back button on the page
            // pushed after this one.
            NavigationPage.SetBackButtonTitle(this, "");

            this.item = item;

            tipoConteudo = item.TipoConteudo;

            Title = "Metas";

            TableSectionMeta.Title = item.Descricao;

            // Only Android gets an icon here. Other platforms keep the toolbar item as the XAML
            // declares it.
            if (Device.RuntimePlatform == Device.Android)
            {
                ToolbarItemSalvar.Icon = "salvar.png";
            }

            // Level names come from Utilidades.LabelsNiveis, so they can differ per setup. The
            // section label is fixed text.
            LabelEmpresa.Text = Utilidades.LabelsNiveis.Empresa;
            LabelPais.Text = Utilidades.LabelsNiveis.Pais;
            LabelRegiao.Text = Utilidades.LabelsNiveis.Regiao;
            LabelEstado.Text = Utilidades.LabelsNiveis.Estado;
            LabelRegional.Text = Utilidades.LabelsNiveis.Regional;
            LabelCidade.Text = Utilidades.LabelsNiveis.Cidade;
            LabelUnidade.Text = Utilidades.LabelsNiveis.Unidade;
            LabelSecao.Text = "Seção";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The inputs are added on the first appearance only; the page can appear again.
            if (GridEmpresa.Children.Count > 1)
                return;

            // The order here must match the index-to-grid mapping in both loops: index 0 goes to
            // GridEmpresa, and so on up to index 7, which goes to GridSecao. The names also build
            // the binding paths.
            string[] campos = new string[8] { "Empresa", "Pais", "Regiao", "Estado", "Regional", "Cidade", "Unidade", "Secao" };

            if (tipoConteudo.Equals(TipoConteudoEnum.Tempo))
            {
                for (int i = 0; i < campos.Length; i++)
                {
                    TimePicker TimePickerTempo = new TimePicker()
                    {
                        Margin = new Thickness(0, 0, 30, 0)
                    };

                    // Time inputs bind to the level name plus "Tempo". For example, index 5 binds
                    // to "CidadeTempo".
                    TimePickerTempo.SetBinding(TimePicker.TimeProperty, campos[i] + "Tempo");

                    // Every input goes into row 0, column 1 of its own level's grid, next to
                    // whatever the XAML already placed there.
                    Grid.SetRow(TimePickerTempo, 0);
                    Grid.SetColumn(TimePickerTempo, 1);

                    if (i == 0)
                        GridEmpresa.Children.Add(TimePickerTempo);
                    else if (i == 1)
                        GridPais.Children.Add(TimePickerTempo);
                    else if (i == 2)
                        GridRegiao.Children.Add(TimePickerTempo);
                    else if (i == 3)
                        GridEstado.Children.Add(TimePickerTempo);
                    else if (i == 4)
                        GridRegional.Children.Add(TimePickerTempo);
                    else if (i == 5)
                        GridCidade.Children.Add(TimePickerTempo);
                    else if (i == 6)
                        GridUnidade.Children.Add(TimePickerTempo);
                    else if (i == 7)
                        GridSecao.Children.Add(TimePickerTempo);
                }
            }
            else if (tipoConteudo.Equals(TipoConteudoEnum.Quantidade))
            {
                for (int i = 0; i < campos.Length; i++)
                {
                    Entry EntryQuantidade = new Entry()
                    {
                        Margin = new Thickness(0, 0, 30, 0),
                        Keyboard = Keyboard.Numeric,
                    };

                    // Quantity inputs bind Text to the bare level name, for example "Unidade".
                    // Each Entry gets its own NumericValidationBehavior instance rather than
                    // sharing one.
                    EntryQuantidade.SetBinding(Entry.TextProperty, campos[i]);
                    EntryQuantidade.Behaviors.Add(new NumericValidationBehavior());

                    Grid.SetRow(EntryQuantidade, 0);
                    Grid.SetColumn(EntryQuantidade, 1);

                    if (i == 0)
                        GridEmpresa.Children.Add(EntryQuantidade);
                    else if (i == 1)
                        GridPais.Children.Add(EntryQuantidade);
                    else if (i == 2)
                        GridRegiao.Children.Add(EntryQuantidade);
                    else if (i == 3)
                        GridEstado.Children.Add(EntryQuantidade);
                    else if (i == 4)
                        GridRegional.Children.Add(EntryQuantidade);
                    else if (i == 5)
                        GridCidade.Children.Add(EntryQuantidade);
                    else if (i == 6)
                        GridUnidade.Children.Add(EntryQuantidade);
                    else if (i == 7)
                        GridSecao.Children.Add(EntryQuantidade);
                }
            }

            // Each deeper root level removes one more leading row. A Pais root removes only
            // Empresa, while a Secao root removes seven rows and leaves only Secao. A root of any
            // other type removes nothing. The inputs were already added to the grids of the
            // removed cells; they are just no longer shown.
            if (Utilidades.NivelRoot.Tipo.Equals(NivelEnum.Pais))
                TableSectionMeta.Remove(ViewCellEmpresa);
            else if (Utilidades.NivelRoot.Tipo.Equals(NivelEnum.Regiao))
            {
                TableSectionMeta.Remove(ViewCellEmpresa);
                TableSectionMeta.Remove(ViewCellPais);
            }
            else if (Utilidades.NivelRoot.Tipo.Equals(NivelEnum.Estado))
            {
                TableSectionMeta.Remove(ViewCellEmpresa);
                TableSectionMeta.Remove(ViewCellPais);
                TableSectionMeta.Remove(ViewCellRegiao);
            }
            else if (Utilidades.NivelRoot.Tipo.Equals(NivelEnum.Regional))
            {
                TableSectionMeta.Remove(ViewCellEmpresa);
                TableSectionMeta.Remove(ViewCellPais);
                TableSectionMeta.Remove(ViewCellRegiao);
                TableSectionMeta.Remove(ViewCellEstado);
            }
            else if (Utilidades.NivelRoot.Tipo.Equals(NivelEnum.Cidade))
            {
                TableSectionMeta.Remove(ViewCellEmpresa);
                TableSectionMeta.Remove(ViewCellPais);
                TableSectionMeta.Remove(ViewCellRegiao);
                TableSectionMeta.Remove(ViewCellEstado);
                TableSectionMeta.Remove(ViewCellRegional);
            }
            else if (Utilidades.NivelRoot.Tipo.Equals(NivelEnum.Unidade))
            {
                TableSectionMeta.Remove(ViewCellEmpresa);
                TableSectionMeta.Remove(ViewCellPais);
                TableSectionMeta.Remove(ViewCellRegiao);
                TableSectionMeta.Remove(ViewCellEstado);
                TableSectionMeta.Remove(ViewCellRegional);
                TableSectionMeta.Remove(ViewCellCidade);
            }
            else if (Utilidades.NivelRoot.Tipo.Equals(NivelEnum.Secao))
            {
                TableSectionMeta.Remove(ViewCellEmpresa);
                TableSectionMeta.Remove(ViewCellPais);
                TableSectionMeta.Remove(ViewCellRegiao);
                TableSectionMeta.Remove(ViewCellEstado);
                TableSectionMeta.Remove(ViewCellRegional);
                TableSectionMeta.Remove(ViewCellCidade);
                TableSectionMeta.Remove(ViewCellUnidade);
            }
        }

        /// <summary>
        /// PopAsync is not awaited, so this returns before the pop animation finishes and ignores
        /// any error from the navigation task.
        /// </summary>
        public void Cancelar()
        {
            Navigation.PopAsync();
        }
        #endregion
    }
}
