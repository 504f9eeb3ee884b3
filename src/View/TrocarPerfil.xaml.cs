using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrocarPerfil : ContentPage
    {
        public TrocarPerfil()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = new TrocarPerfilViewModel(this);

            Title = "Trocar Perfil";
        }

        /// <summary>
        /// The chosen profile's id is kept as "idPerfil" and the session is rebuilt by the Login
        /// page's automatic entry, whose MontarArvore reads it. As when a profile is first taken,
        /// the stored indicators are cleared so that the new profile's parameters apply.
        /// </summary>
        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            var perfil = (AcessoPerfil)e.Item;

            if (Utilidades.Perfil != null && perfil.Id == Utilidades.Perfil.Id)
                return;

            Utilidades.AdicionaPropriedade("idPerfil", perfil.Id);
            Utilidades.LimparInformacoes();
            Application.Current.MainPage = new Login();
        }
    }
}
