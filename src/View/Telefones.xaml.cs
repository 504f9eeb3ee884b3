/*
 * Code-behind that makes a TelefonesViewModel, built from the page itself and its constructor
 * arguments, the binding context, sets toolbar icons on Android only, and hands list taps to that
 * view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZendeVik.ViewModel;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Telefones : ContentPage
    {
        public Telefones(string descricao, string tipo, int id, string telefone, string nomeResponsavel)
        {
            InitializeComponent();
            this.BindingContext = new TelefonesViewModel(this, descricao, tipo, id, telefone, nomeResponsavel);
            NavigationPage.SetBackButtonTitle(this, "");
            this.Title = "Telefones";

            // Only Android gets these icons here; other platforms keep whatever the XAML gives the
            // toolbar items.
            if (Device.RuntimePlatform == "Android")
            {
                this.ToolbarItemNovo.Icon = "novo.png";
                this.ToolbarItemContatos.Icon = "contatos.png";
            }
        }

        /// <summary>
        /// The selection is cleared first so the tapped row does not stay highlighted, then the tap
        /// event goes to the view model.
        /// </summary>
        public void OnItemTapped(Object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            ((TelefonesViewModel)BindingContext).SelecionarItem(e);
        }
    }
}
