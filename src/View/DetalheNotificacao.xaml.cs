/*
 * Page for one notification: it binds a view model built from the page and the notification,
 * blanks the back-button title and, on Android, swaps two toolbar icons.
 */
using Xamarin.Forms;

using ZendeVik.Model;
using ZendeVik.ViewModel;

namespace ZendeVik.View
{
    public partial class DetalheNotificacao : ContentPage
    {
        public DetalheNotificacao (Notificacao notificacao)
        {
            InitializeComponent();
            BindingContext = new DetalheNotificacaoViewModel(this, notificacao);

            NavigationPage.SetBackButtonTitle(this, "");

            // Only Android gets these icon files; other platforms keep the icons already set.
            if (Device.RuntimePlatform == "Android")
            {
                ToolbarExcluir.Icon = "excluir.png";
                ToolbarIrParaNivel.Icon = "ir_branco.png";
            }
        }
    }
}
