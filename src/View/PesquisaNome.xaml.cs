using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PesquisaNome : ContentPage
	{
		public PesquisaNome ()
		{
			InitializeComponent ();
			Title = "Pesquisa por Nome";
			// The view model gets the page itself.
			BindingContext = new PesquisaNomeViewModel(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SearchBarPesquisa.Focus();
        }

        /// <summary>
        /// Clearing the selection lets the same row be tapped again; a still-selected row may not
        /// raise a new tap, and actions come from the row's image taps.
        /// </summary>
        private void ListViewPesquisa_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Se eu não tirar o Selecionado, dá problema quando tenta Re'Selecionar algum nó no Relacionamentos.cs
            ListViewPesquisa.SelectedItem = null;
        }
    }
}
