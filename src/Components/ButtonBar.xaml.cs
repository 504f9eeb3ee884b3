/*
 * Turns a row of tappable images into a navigation bar. Each tap first plays a short press
 * animation on the tapped image, then either runs a command on the page's view model or pushes a
 * new page. The bindable Tipo value decides which view model type the BindingContext is cast to.
 * The host page must therefore set Tipo to match its own BindingContext for the home, filter and
 * phone images to act.
 */
using ZendeVik.Util;
using ZendeVik.View;
using ZendeVik.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonBar : ContentView
    {

		#region Bindable Properties


        /// <summary>
        /// Defaults to 0, which no switch below handles, so until Tipo is set to 1 or 2 the
        /// command-driven images only animate.
        /// </summary>
        public static readonly BindableProperty TipoProperty =
            BindableProperty.Create("Tipo",
                typeof(int),
                typeof(ButtonBar), 0);

        #endregion


        #region Properties


        public int Tipo
        {
            get
            {
                return (int)GetValue(TipoProperty);
            }

            set
            {
                SetValue(TipoProperty, value);
            }
        }

        #endregion

        public ButtonBar()
        {
            InitializeComponent();
        }

        private async void ImageHome_Tapped(object sender, EventArgs e)
        {
            ImageHome.AnchorX = 0.48;
            ImageHome.AnchorY = 0.48;
            // Shrinks to 80% over 50 ms, holds for 50 ms, then restores over 50 ms, so the command
            // runs about 150 ms after the tap; the 0.48 anchors put the scale origin just left of
            // and above the centre.
            await ImageHome.ScaleTo(0.8, 50, Easing.Linear);
            await Task.Delay(50);
            await ImageHome.ScaleTo(1, 50, Easing.Linear);

            // Tipo 1 expects a HomeViewModel and Tipo 2 an AtendentesViewModel; a BindingContext
            // of another type makes the cast throw an InvalidCastException inside this async void
            // handler.
            switch (Tipo)
            {
                case 1:
                    ((HomeViewModel)this.BindingContext).HomeCommand.Execute(null);
                    break;
                case 2:
                    ((AtendentesViewModel)this.BindingContext).HomeCommand.Execute(null);
                    break;
            }
        }

        private async void ImageFiltro_Tapped(object sender, EventArgs e)
        {
            ImageFiltro.AnchorX = 0.48;
            ImageFiltro.AnchorY = 0.48;
            await ImageFiltro.ScaleTo(0.8, 50, Easing.Linear);
            await Task.Delay(50);
            await ImageFiltro.ScaleTo(1, 50, Easing.Linear);

            // Same Tipo-to-view-model mapping as the home image, forwarding to FiltrarCommand
            // instead.
            switch (Tipo)
            {
                case 1:
                    ((HomeViewModel)this.BindingContext).FiltrarCommand.Execute(null);
                    break;
                case 2:
                    ((AtendentesViewModel)this.BindingContext).FiltrarCommand.Execute(null);
                    break;
            }
        }

        private async void ImageTelefone_Tapped(object sender, EventArgs e)
        {
            ImageTelefone.AnchorX = 0.48;
            ImageTelefone.AnchorY = 0.48;
            await ImageTelefone.ScaleTo(0.8, 50, Easing.Linear);
            await Task.Delay(50);
            await ImageTelefone.ScaleTo(1, 50, Easing.Linear);
            // Same mapping again, forwarding to ChamadaTelefonicaCommand.
            switch (Tipo)
            {
                case 1:
                    ((HomeViewModel)this.BindingContext).ChamadaTelefonicaCommand.Execute(null);
                    break;
                case 2:
                    ((AtendentesViewModel)this.BindingContext).ChamadaTelefonicaCommand.Execute(null);
                    break;
            }
            
        }

        private async void ImagePerfil_Tapped(object sender, EventArgs e)
        {
            ImagePerfil.AnchorX = 0.48;
            ImagePerfil.AnchorY = 0.48;
            await ImagePerfil.ScaleTo(0.8, 50, Easing.Linear);
            await Task.Delay(50);
            await ImagePerfil.ScaleTo(1, 50, Easing.Linear);
            // The profile and notification images ignore Tipo and BindingContext entirely; after
            // the animation they push a fresh page through this view's Navigation on every tap.
            await this.Navigation.PushAsync(new Configuracoes());
        }

        private async void ImageNotificacao_Tapped(object sender, EventArgs e)
        {
            ImageNotificacao.AnchorX = 0.48;
            ImageNotificacao.AnchorY = 0.48;
            await ImageNotificacao.ScaleTo(0.8, 50, Easing.Linear);
            await Task.Delay(50);
            await ImageNotificacao.ScaleTo(1, 50, Easing.Linear);
            await this.Navigation.PushAsync(new Notificacoes());
        }
    }
}
