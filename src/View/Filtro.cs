/*
 * Filter page whose logic lives in a FiltroViewModel built from the page and a starting Nivel. Tap
 * handlers clear the list selection and pass the tap to the view model. RecalculaListHeight sizes
 * the list from a row count and gives the stack the rest of the frame's height.
 */
using ZendeVik.Model;
using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Filtro : ContentPage {
        public Filtro(Nivel nivel) {
            InitializeComponent();
            BindingContext = new FiltroViewModel(this,nivel);

            NavigationPage.SetBackButtonTitle(this,"");
            Title = "Filtro";

            if (Device.RuntimePlatform == "Android") {
                ((ToolbarItem)ToolbarItemFiltrar).Icon = "filtro.png";
            }
        }

        
        public void OnItemTapped1(object sender, ItemTappedEventArgs e) {
            ((ListView)sender).SelectedItem = null;
            Nivel nivel = (Nivel)e.Item;
            // Only levels flagged as removable are deleted on tap; other taps do nothing.
            if (nivel.IsLiberadoExclusaoFiltro) {
                ((FiltroViewModel)this.BindingContext).ExcluirNivelCommand.Execute((Nivel)e.Item);
            }

        }

        public void OnItemTapped2(object sender, ItemTappedEventArgs e) {
            ((ListView)sender).SelectedItem = null;
            ((FiltroViewModel)this.BindingContext).SelecionarNivel(e);
        }

        public void RecalculaListHeight(int count) {
            StackLayoutNiveis.IsVisible = false;
            count++;
            // One extra row is added: count 3 with RowHeight 40 gives 4*40-15 = 145.
            ListNiveis.HeightRequest = (count * ListNiveis.RowHeight) - 15;            
            // Before layout the frame has no positive height, so the stack keeps its earlier
            // height request.
            if (FrameTeste.Height > 0) {
                StackLayoutNiveis.HeightRequest = FrameTeste.Height - ListNiveis.HeightRequest;
            }
            Teste();
        }

        public async void Teste() {
            StackLayoutNiveis.IsVisible = true;
        }

    }
}
