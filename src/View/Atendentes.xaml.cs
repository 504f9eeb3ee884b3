/*
 * A page whose data and behaviour come from an AtendentesViewModel, built from the page itself and
 * the attendant, id and parent level it is given; the back button shows no title.
 */
using ZendeVik.Model;
using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Atendentes : ContentPage
    {
        public Atendentes(AtendenteResponseItem atendente, int idAtendente, Nivel nivelPai)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = new AtendentesViewModel(this, atendente, idAtendente, nivelPai);

            Title = "Atendente";
        }
    }
}
