/*
 * A page whose data and behaviour come from a ListagemSenhasViewModel, built from the page itself
 * and the listing and level it is given; the back button shows no title.
 */
using ZendeVik.Model;
using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListagemSenhas : ContentPage
    {
        public ListagemSenhas(ListagemSenha listagemSenha, Nivel nivel)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = new ListagemSenhasViewModel(this, listagemSenha, nivel);

            Title = "Senhas em Espera";
        }
    }
}
