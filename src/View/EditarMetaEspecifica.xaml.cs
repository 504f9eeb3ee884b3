/*
 * Page for editing a single target value of an information item within a level. The constructor
 * builds the view model from the page, level and item, then fills the section title and
 * description. OnAppearing adds an editor that depends on the item's content type: a time picker
 * bound to MetaTempo, or a numeric entry bound to Meta.
 */
using ZendeVik.Enum;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarMetaEspecifica : ContentPage
    {
        Nivel Nivel;
        Informacao Informacao;

        public EditarMetaEspecifica(Nivel nivel, Informacao informacao)
        {
            InitializeComponent();
            // Controls added later in OnAppearing inherit this binding context, so their binding
            // paths resolve against this view model.
            BindingContext = new EditarMetaEspecificaViewModel(this, nivel, informacao);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "");

            Nivel = nivel;
            Informacao = informacao;

            Title = "Meta Específica";

            TableSectionEdicao.Title = nivel.Nome;

            txtDescricao.Text = Informacao.Descricao;

            if (Device.RuntimePlatform == "Android")
            {
                ToolbarItemSalvar.Icon = "salvar.png";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The editor is added on the first appearance only; the page can appear again.
            if (GridEdicao.Children.Count > 1)
                return;

            // Any other content type adds no editor, so the child-count check never stops this
            // method and it runs again on every appearance.
            if (Informacao.TipoConteudo.Equals(TipoConteudoEnum.Tempo))
            {
                var datePicker = new TimePicker
                {
                    Margin = new Thickness(0, 0, 30, 0)
                };
                datePicker.SetBinding(TimePicker.TimeProperty, "MetaTempo");
                // Both editors take row 0, column 1 of the grid, with a 30-unit right margin.
                Grid.SetRow(datePicker, 0);
                Grid.SetColumn(datePicker, 1);
                GridEdicao.Children.Add(datePicker);

            }
            else
            {
                if (Informacao.TipoConteudo.Equals(TipoConteudoEnum.Quantidade))
                {
                    var entry = new Entry
                    {
                        Margin = new Thickness(0, 0, 30, 0),
                        Keyboard = Keyboard.Numeric
                    };
                    // The text is bound to Meta while the numeric keyboard and the behavior below
                    // limit what can be typed.
                    entry.SetBinding(Entry.TextProperty, "Meta");
                    entry.Behaviors.Add(new NumericValidationBehavior());
                    Grid.SetRow(entry, 0);
                    Grid.SetColumn(entry, 1);
                    GridEdicao.Children.Add(entry);
                }
            }
            
        }
    }
}
