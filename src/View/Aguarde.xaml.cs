using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Aguarde : ContentPage
    {
        public Aguarde()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page closes itself when the automatic entry ends, so the back button is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
