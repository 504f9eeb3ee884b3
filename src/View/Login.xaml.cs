/*
 * Sets up the login page, binding it to a LoginViewModel that receives the page itself, and on iOS
 * makes the two entry fields' text and placeholder black.
 */
using ZendeVik.ViewModel;
using ZendeVik.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            // Must run first, because it creates the named controls EntryLogin and EntrySenha that
            // the iOS block below uses.
            InitializeComponent();

            // Pages pushed from this one show a back button with no title text.
            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = new LoginViewModel(this);

            if (Device.RuntimePlatform == Device.iOS)
            {
                EntryLogin.TextColor = Color.Black;
                EntryLogin.PlaceholderColor = Color.Black;
                EntrySenha.TextColor = Color.Black;
                EntrySenha.PlaceholderColor = Color.Black;
            }
        }
    }
}
