/*
 * Backs a phone list page for one item identified by Tipo and Id. On each appearance it rebuilds
 * the list from an optional fixed responsible phone plus entries stored in
 * Application.Current.Properties under "Telefones_{Tipo}_{Id}", the same key handed to the edit
 * and contact-import pages. Commands open a blank editor, import from the device address book
 * after a permission check, and dial a number; tapping an editable entry opens it for editing.
 */
using Acr.UserDialogs;
using Plugin.ContactService;
using Plugin.ContactService.Shared;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    class TelefonesViewModel : ViewModelBase
    {
        Page Page { get; set; }
        string Tipo { get; set; }
        int Id { get; set; }
        string Telefone { get; set; }
        string NomeResponsavel { get; set; }

        public string Descricao { get { return GetValue<string>(); } set { SetValue(value); } }
        public ObservableCollection<Telefone> Telefones { get; set; }

        public TelefonesViewModel(Page page, string descricao, string tipo, int id, string telefone, string nomeResponsavel) : base(page)
        {
            Page = page;
            Descricao = descricao;
            Tipo = tipo;
            Id = id;
            Telefone = telefone;
            NomeResponsavel = nomeResponsavel;

            Telefones = new ObservableCollection<Telefone>();

            // Seeds the shared phone counter at "1" only when it is absent, so an existing value
            // survives a new view model.
            if (!Application.Current.Properties.ContainsKey("ContadorTelefone"))
                Utilidades.AdicionaPropriedade("ContadorTelefone", "1");
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Cleared first because this runs on every appearance; without it, entries would be
            // duplicated each time the page is shown again.
            Telefones.Clear();

            // The responsible's phone gets id 0 and Editavel false, so SelecionarItem never opens
            // it for editing.
            if (Telefone != null && !Telefone.Trim().Equals(""))
            {
                var tel = new Telefone(0, NomeResponsavel, Telefone.Trim());
                tel.Editavel = false;
                Telefones.Add(tel);
            }

            var key = "Telefones_" + Tipo + "_" + Id;

            if (Application.Current.Properties.ContainsKey(key))
            {
                // Entries are stored comma-separated as "id;name;number"; for example,
                // "2;Portaria;1234,5;Recepção;5678" yields two phones with ids 2 and 5.
                string[] telefonesPropriedade = Application.Current.Properties[key].ToString().Split(',');

                foreach (var item in telefonesPropriedade)
                {
                    if (!item.Equals(""))
                    {
                        string[] itemTelefone = item.Split(';');

                        // Entries without exactly three non-empty parts are skipped; the id part
                        // must still parse as an integer, or Int32.Parse throws.
                        if (itemTelefone.Length == 3 && !itemTelefone[0].Equals("") && !itemTelefone[1].Equals("") && !itemTelefone[2].Equals(""))
                        {
                            Telefones.Add(new Telefone(Int32.Parse(itemTelefone[0]), itemTelefone[1], itemTelefone[2]));
                        }
                    }
                }
            }
        }

        public Command NovoCommand
        {
            get
            {
                // A new Command is built on every read of the property.
                return new Command(async () =>
                {
                    // Opens the editor with true and a fresh Telefone, whereas SelecionarItem
                    // passes false and an existing entry.
                    await Page.Navigation.PushAsync(new TelefoneEdicao(true, new Telefone(), "Telefones_" + Tipo + "_" + Id));
                });
            }
        }

        public Command NovoAgendaCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Contacts);

                    if (status != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Contacts))
                        {
                            // The rationale alert is not awaited, so the system permission request
                            // follows at once.
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Title = "Contatos",
                                Message = "O ZendeVik 2 precisa de sua permissão para acessar seus contatos.",
                                OkText = "Fechar"
                            });
                        }

                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                        status = results[Permission.Contacts];
                    }

                    if (status == PermissionStatus.Granted)
                    {
                        UserDialogs.Instance.ShowLoading("Por favor, aguarde...");

                        var listaContatos = new List<TelefoneAgenda>();

                        // Cached contacts for the current user are reused when any exist, so the
                        // device address book is read only when the cache is empty.
                        var contatos = await App.Database.BuscarTelefonesAgenda();

                        if (contatos != null && contatos.Count > 0)
                        {
                            foreach (var item in contatos)
                            {
                                // Each cached row is copied into a new TelefoneAgenda stamped with
                                // the current user.
                                listaContatos.Add(new TelefoneAgenda(item.Nome, item.Telefone, Utilidades.GetProp("usuario")));
                            }
                        }
                        else
                        {
                            var todosContatos = await CrossContactService.Current.GetContactListAsync();

                            foreach (Contact item in todosContatos)
                            {
                                var telefone = new TelefoneAgenda(item.Name, item.Number, Utilidades.GetProp("usuario"));

                                listaContatos.Add(telefone);
                                // Each device contact is written to the cache as it is read, so
                                // the next import takes the cached branch.
                                App.Database.SalvarTelefoneAgenda(telefone);
                            }
                        }

                        UserDialogs.Instance.HideLoading();

                        await Page.Navigation.PushAsync(new TelefoneNovoAgenda(listaContatos, "Telefones_" + Tipo + "_" + Id));
                    }
                    else if (status != PermissionStatus.Unknown)
                    {
                        // Shown for any final status other than Granted and Unknown; with Unknown,
                        // the command ends silently.
                        UserDialogs.Instance.Alert(new AlertConfig
                        {
                            Title = "Permissão Negada",
                            Message = "Não foi permitido que o ZendeVik 2 acesse seus contatos.",
                            OkText = "Fechar"
                        });
                    }
                });
            }
        }

        public Command<Telefone> ChamadaTelefonicaCommand
        {
            get
            {
                // Only parentheses are stripped before dialing; for example, "(11)5555-0000" is
                // dialed as "115555-0000".
                return new Command<Telefone>((telefone) =>
                    CrossMessaging.Current.PhoneDialer.MakePhoneCall(telefone.Numero.Replace("(", "").Replace(")", "")));
            }
        }

        public void SelecionarItem(ItemTappedEventArgs e)
        {
            var telefone = e.Item as Telefone;

            // Non-editable entries, such as the responsible's phone, ignore the tap; navigation
            // starts without being awaited.
            if (telefone.Editavel)
                Page.Navigation.PushAsync(new TelefoneEdicao(false, telefone, "Telefones_" + Tipo + "_" + Id));
        }
    }
}
