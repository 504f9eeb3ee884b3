using System;
using Com.OneSignal;
using ZendeVik.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Configuracoes : ContentPage
	{
		public Configuracoes()
		{
			// InitializeComponent must run first, because it creates the toolbar items that are
			// assigned icons below.
			InitializeComponent();

            // BINDING CONTEXT PARA O LISTVIEW
            BindingContext = new ViewModel.ConfiguracoesViewModel(this);

            // NÃO APRENSENTAR O TEXTO DO BOTÃO BACK QUE VEM POR PADRÃO
            NavigationPage.SetBackButtonTitle(this, "");

            // TÍTULO COM O NOME DO USUÁRIO
            Title = Application.Current.Properties["nomeUsuario"].ToString();

            // ÍCONES DOS ITENS DA TOOLBAR CASO SEJA ANDROID
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the toolbar shows these icons; other platforms keep the Text labels.
                ToolbarItemSair.Icon = "sair.png";
                ToolbarItemAjuda.Icon = "manual.png";
            }
		}

        // AÇÃO DO ITEM QUE FOI PRESSIONADO NO LISTVIEW
        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // The selection is cleared before navigating so the row does not stay highlighted, and
            // tapping the same indicator again still raises ItemTapped.
            Navigation.PushAsync(new EditarMeta((Informacao)e.Item));
        }

        // AÇÃO DO ITEM DE SAÍDA DA TOOLBAR
        public async void OnItemTapped_Sair(object sender, EventArgs e)
        {
            // Nothing is cleared or disposed unless the user confirms. Clearing Properties first
            // drops the stored user name that the constructor reads, so this page cannot be
            // rebuilt once the session is gone.
            var retorno = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig { Title = "Sair", Message = "Deseja sair do aplicativo?", OkText = "Sim", CancelText = "Não" });
            if (retorno)
            {
                // A APLICAÇÃO DESTRÓI TODAS AS VARIÁVEIS
                Application.Current.Properties.Clear();

                // DESCONECTA AO SERVIDOR
                Service.SocketManager.client.Dispose();

                // REMOVE A INSCRIÇÃO NOTIFICAÇÃO ONESIGNAL
                OneSignal.Current.SetSubscription(false);

                // VAI PARA A PÁGINA LOGIN
                Application.Current.MainPage = new Login();
            }
        }

        // AÇÃO DO ITEM DE AJUDA DA TOOLBAR
        public async void OnItemTapped_Ajuda(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Ajuda());
        }
    }
}
