/*
 * Carousel page that sets the "apresentacao_visualizada" property to true when constructed, and
 * whose back handler removes it from navigation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZendeVik.Util;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Apresentacao : CarouselPage
	{
		public Apresentacao ()
		{
			InitializeComponent ();

            Utilidades.AdicionaPropriedade("apresentacao_visualizada", true);
        }
        private void Voltar_Clicked(object sender, EventArgs e)
        {
            // The pop is not awaited, so the handler returns before navigation finishes.
            Navigation.PopAsync();
        }
    }
}
