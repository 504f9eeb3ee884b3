/*
 * Code-behind for a Xamarin.Forms page whose view model is built from the constructor arguments.
 * The page passes list taps and home and filter taps to that view model, and pushes the settings
 * and notification pages itself. Each image handler awaits a short shrink-and-restore bounce of
 * about 150 ms before it acts.
 */
using System;
using System.Threading.Tasks;
using Plugin.Settings;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Detalhes : ContentPage
    {
        public Detalhes(Extratificar extratificar, Nivel nivelPai, Informacao informacao)
        {
            InitializeComponent();

            // An empty back-button title means pages pushed from here show no text beside their
            // back arrow.
            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = new DetalhesViewModel(this, extratificar, nivelPai, informacao);

            // The title is the plural description of the level one below the parent's type.
            Title = Utilidades.DescricaoNivelPlural(Utilidades.VerificaNivelAbaixo(nivelPai.Tipo));

            StyleId = "";
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView lv = (ListView)sender;
            // Clearing the selection removes the highlight and lets the same row be tapped again.
            lv.SelectedItem = null;
            ((DetalhesViewModel)BindingContext).SelecionarItem(e);
        }

        async void ImageHome_Tapped(object sender, EventArgs e)
        {
            // Anchoring near the centre makes the image shrink to 0.80 around its middle, pause 50
            // ms, then grow back.
            ImageHome.AnchorX = 0.48;
            ImageHome.AnchorY = 0.48;
            await ImageHome.ScaleTo(0.80, 50);
            await Task.Delay(50);
            await ImageHome.ScaleTo(1, 50);

            ((DetalhesViewModel)BindingContext).HomeCommand.Execute(null);
        }

        async void ImageFiltro_Tapped(object sender, EventArgs e)
        {
            ImageFiltro.AnchorX = 0.48;
            ImageFiltro.AnchorY = 0.48;
            await ImageFiltro.ScaleTo(0.80, 50);
            await Task.Delay(50);
            await ImageFiltro.ScaleTo(1, 50);

            DetalhesViewModel d = ((DetalhesViewModel)BindingContext);
            d.FiltrarCommand.Execute(null);
        }

        async void ImagePerfil_Tapped(object sender, EventArgs e)
        {
            ImagePerfil.AnchorX = 0.48;
            ImagePerfil.AnchorY = 0.48;
            await ImagePerfil.ScaleTo(0.80, 50);
            await Task.Delay(50);
            await ImagePerfil.ScaleTo(1, 50);

            // Settings are opened by direct navigation, not through a view model command.
            await Navigation.PushAsync(new Configuracoes());
        }

        async void ImageNotificacao_Tapped(object sender, EventArgs e)
        {
            ImageNotificacao.AnchorX = 0.48;
            ImageNotificacao.AnchorY = 0.48;
            await ImageNotificacao.ScaleTo(0.80, 50);
            await Task.Delay(50);
            await ImageNotificacao.ScaleTo(1, 50);

            await Navigation.PushAsync(new Notificacoes());
        }
    }
}
