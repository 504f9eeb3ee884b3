/*
 * Lists contacts from the device address book as Telefone items and, on a tap, appends the chosen
 * one to the same ",id;name;number" text store used by TelefoneEdicaoViewModel.
 * PreencheListaContatos turns TelefoneAgenda entries into Telefone items sorted by name. Atualizar
 * reloads contacts through CrossContactService, after first clearing the copy saved in
 * App.Database. SelecionarItem takes the next id from "ContadorTelefone".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ZendeVik.Model;
using ZendeVik.Util;
using Plugin.ContactService;
using Plugin.ContactService.Shared;
using Xamarin.Forms;
using ZendeVik.View;

namespace ZendeVik.ViewModel
{
    class TelefoneNovoAgendaViewModel : ViewModelBase
    {
        private string propriedade;
        public ObservableCollection<Telefone> Contatos { get; set; }
        public TelefoneNovoAgendaViewModel(Page page, List<TelefoneAgenda> contatos, string propriedade) : base(page)
        {
            this.propriedade = propriedade;
            PreencheListaContatos(contatos);
        }

        private void PreencheListaContatos(List<TelefoneAgenda> contatos)
        {
            Contatos = new ObservableCollection<Telefone>();
            List<Telefone> lista = new List<Telefone>();
            for (var i = 0; i < contatos.Count; i++)
            {
                Telefone tel = new Telefone();
                tel.Nome = contatos[i].Nome;
                // Off Android, the phone text holds the number between "stringValue=" and the next
                // comma, so betweenStrings cuts it out. On Android the text is used as it is.
                if (Device.OS != TargetPlatform.Android)
                {
                    tel.Numero = betweenStrings(contatos[i].Telefone, "stringValue=", ",");
                }
                else
                {
                    tel.Numero = contatos[i].Telefone;
                }
                
                lista.Add(tel);
            }
            // String.Compare places a null name before any other name.
            lista.Sort((x, y) => { return String.Compare(x.Nome, y.Nome); });
            // Replaces the empty collection created above. The property is plain, so a change
            // notice follows.
            Contatos = new ObservableCollection<Telefone>(lista);
            OnPropertyChanged("Contatos");
        }

        public async void Atualizar()
        {
            UserDialogs.Instance.ShowLoading("Por favor, aguarde...");
            // The saved copy is deleted before the fetch, and each contact is saved again as it is
            // read, tagged with the "usuario" property.
            App.Database.ExcluirTelefones();
            var contacts = await CrossContactService.Current.GetContactListAsync();
            var contatos = new List<TelefoneAgenda>();
            foreach (Contact c in contacts)
            {
                TelefoneAgenda ta = new TelefoneAgenda(c.Name, c.Number, Utilidades.GetProp("usuario"));
                contatos.Add(ta);
                App.Database.SalvarTelefoneAgenda(ta);
            }
            PreencheListaContatos(contatos);
            UserDialogs.Instance.HideLoading();
        }

        private string betweenStrings(string text, string start, string end)
        {
            // p1 is the index just past start. For example, "x stringValue=123, y" gives p1 at
            // "1", p2 at the comma and the result "123".
            int p1 = text.IndexOf(start) + start.Length;
            int p2 = text.IndexOf(end, p1);

            // An empty end returns everything after start.
            if (end == "") return text.Substring(p1);
            else return text.Substring(p1, p2 - p1);
        }

        public void SelecionarItem(Xamarin.Forms.ItemTappedEventArgs e)
        {
            var selecionado = e.Item as Telefone;
            string peopleNumbers = "";
            if (Application.Current.Properties.ContainsKey(propriedade))
            {
                peopleNumbers = Application.Current.Properties[propriedade].ToString();
            }

            // Ids follow the same counter as TelefoneEdicaoViewModel. A counter of "4" gives id 5
            // and stores "5".
            var numero = int.Parse(Application.Current.Properties["ContadorTelefone"].ToString());
            numero++;
            Utilidades.AdicionaPropriedade("ContadorTelefone", numero.ToString());
            // A contact's ',' and ';' would split the stored record, so its name drops them.
            peopleNumbers = peopleNumbers + "," + numero + ";" + selecionado.Nome.Replace(",", "").Replace(";", "") + ";" + selecionado.Numero;
            // The whole record text is saved at once, and then the list page closes.
            Utilidades.AdicionaPropriedade(propriedade, peopleNumbers);
            Navigation.PopAsync();
            UserDialogs.Instance.Toast("Telefone adicionado com sucesso.");
        }
    }
}
