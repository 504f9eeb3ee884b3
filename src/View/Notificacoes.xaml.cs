/*
 * Sets up a Xamarin.Forms page for notifications, with a NotificacoesViewModel bound to it that
 * receives the page itself. Each tapped list row is unselected and its Notificacao is passed to
 * the view model.
 */
using Newtonsoft.Json;
using Plugin.Badge;
using ZendeVik.ViewModel;
using ZendeVik.Model;

using Plugin.Settings;
using Xamarin.Forms;
using ZendeVik;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class Notificacoes : ContentPage
        {
            public Notificacoes()
            {                
                InitializeComponent();

                BindingContext = new NotificacoesViewModel(this);
                
                NavigationPage.SetBackButtonTitle(this, "");
                Title = "Notificações";

                // Only Android gets the delete toolbar icon set here.
                if(Device.RuntimePlatform == "Android")
                {
                    ToolbarExcluir.Icon= "excluir.png";
                }
            }

            /// <summary>
            /// Clearing the selection lets the same row be tapped again.
            /// </summary>
            public void OnItemTapped(object sender, ItemTappedEventArgs e)
            {
                ((ListView)sender).SelectedItem = null;
                ((NotificacoesViewModel)BindingContext).SelecionarNotificacao((Notificacao)e.Item);
            }
        }
    
}
