/*
 * Shows a summary page whose data and actions live in a ResumoUnidadesViewModel built from the
 * Extratificar and Nivel passed in, plus the page itself. List taps are forwarded to the view
 * model. Four header images each play a short shrink-and-restore animation, then either run a
 * view-model command (home, filter) or push a new page (settings, notifications).
 */
using System;
using System.Threading.Tasks;
using ZendeVik.Model;
using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumoUnidades : ContentPage
    {
        public ResumoUnidades(Extratificar extratificar, Nivel nivel)
        {
            InitializeComponent();
            Title = "Resumo das Unidades";
            // Set after InitializeComponent, so the bindings declared in XAML resolve against this
            // view model.
            BindingContext = new ResumoUnidadesViewModel(this, extratificar, nivel);
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var list = (ListView)sender;
            // Clearing the selection drops the row highlight.
            list.SelectedItem = null;
            // The cast assumes BindingContext is still the view model assigned in the constructor.
            ResumoUnidadesViewModel vm = (ResumoUnidadesViewModel)BindingContext;
            vm.SelecionarItem(e);
        }


        private async void ImageHome_Tapped(System.Object sender, EventArgs e)
        {
            // Both anchors at 0.48 put the scaling pivot slightly above and left of the image's
            // centre.
            ImageHome.AnchorX = 0.48;
            ImageHome.AnchorY = 0.48;

            // Shrink to 80% for 50 ms, pause 50 ms, restore for 50 ms, so the command starts about
            // 150 ms after the tap.
            await ImageHome.ScaleTo(0.80, 50, Easing.Linear);
            await Task.Delay(50);
            await ImageHome.ScaleTo(1, 50, Easing.Linear);
            ResumoUnidadesViewModel vm = (ResumoUnidadesViewModel)BindingContext;
            vm.HomeCommand.Execute(null);

        }

        private async void ImageFiltro_Tapped(System.Object sender, EventArgs e)
        {
            ImageFiltro.AnchorX = 0.48;
            ImageFiltro.AnchorY = 0.48;

            await ImageFiltro.ScaleTo(0.80, 50, Easing.Linear);
            await Task.Delay(50);
            await ImageFiltro.ScaleTo(1, 50, Easing.Linear);

            ResumoUnidadesViewModel vm = (ResumoUnidadesViewModel)BindingContext;
            vm.FiltrarCommand.Execute(null);
        }

        private async void ImagePerfil_Tapped(System.Object sender, EventArgs e)
        {
            ImagePerfil.AnchorX = 0.48;
            ImagePerfil.AnchorY = 0.48;

            await ImagePerfil.ScaleTo(0.80, 50, Easing.Linear);
            await Task.Delay(50);
            await ImagePerfil.ScaleTo(1, 50, Easing.Linear);
            // A new Configuracoes page is created on every tap.
            await Navigation.PushAsync(new Configuracoes());
        }

        private async void ImageNotificacao_Tapped(System.Object sender, EventArgs e)
        {
            ImageNotificacao.AnchorX = 0.48;
            ImageNotificacao.AnchorY = 0.48;

            await ImageNotificacao.ScaleTo(0.80, 50, Easing.Linear);
            await Task.Delay(50);
            await ImageNotificacao.ScaleTo(1, 50, Easing.Linear);
            await Navigation.PushAsync(new Notificacoes());
        }
    }
}
