/*
 * A page showing the given address-book contacts through a TelefoneNovoAgendaViewModel, which also
 * gets the page and the property name. Its two handlers pass row taps and refresh requests
 * straight to that view model.
 */
using System;
using System.Collections.Generic;
using ZendeVik.Model;
using ZendeVik.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelefoneNovoAgenda : ContentPage
    {
        public TelefoneNovoAgenda(List<TelefoneAgenda> contatos, string propriedade)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            BindingContext = new TelefoneNovoAgendaViewModel(this, contatos, propriedade);

            Title = "Contatos";
        }

        /// <summary>
        /// Clearing the selection removes the row highlight, and because ItemTapped fires on every
        /// tap, the same contact can be picked again.
        /// </summary>
        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            ((TelefoneNovoAgendaViewModel)BindingContext).SelecionarItem(e);
        }

        void OnAtualizar(object sender, EventArgs e)
        {
            ((TelefoneNovoAgendaViewModel)BindingContext).Atualizar();
        }
    }
}
