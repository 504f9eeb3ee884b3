/*
 * Sets up a Xamarin.Forms page for creating or editing a phone record, and passes the record and
 * the property name to a view model used as the binding context. The constructor's flag picks the
 * title and is kept in a field so that OnAppearing can drop the delete toolbar item for new
 * records. On Android, the save and delete items get icons.
 */
using Newtonsoft.Json;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.ViewModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelefoneEdicao : ContentPage
    {
        bool isNovoRegistro;
        public TelefoneEdicao(bool isNovoRegistro, Telefone telefone, string propriedade)
        {
            InitializeComponent();

            BindingContext = new TelefoneEdicaoViewModel(this, isNovoRegistro, telefone, propriedade);

            // Seta Back do Pai sem Nome
            NavigationPage.SetBackButtonTitle(this, "");

            this.isNovoRegistro = isNovoRegistro;
            if (isNovoRegistro)
            {
                Title = "Novo";
            }
            else
            {
                Title = "Edição";
            }

            // Se for Android, adiciona ícones na Toolbar
            if (Device.RuntimePlatform == Device.Android)
            {
                ToolbarItemExcluir.Icon = "excluir.png";
                ToolbarItemSalvar.Icon = "salvar.png";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Se um novo registro for detectado, remove Toolbar de Excluir
            if (isNovoRegistro)
            {
                // This runs on every appearance, so on later appearances the item is already gone
                // and Remove does nothing.
                ToolbarItems.Remove(ToolbarItemExcluir);
            }
        }
    }
}
