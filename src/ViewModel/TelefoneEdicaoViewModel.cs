/*
 * Edits, creates or deletes one phone contact stored as text in Application.Current.Properties
 * under the key in propriedade. That text is a sequence of records, each written as
 * ",id;name;number", and new ids come from the incrementing "ContadorTelefone" property.
 * SalvarCommand either appends a record or rewrites every record whose id matches the Telefone
 * passed in. ExcluirCommand blanks that record after a confirmation. Both save through
 * Utilidades.AdicionaPropriedade, then pop the page and show a toast.
 */
using System;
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
    class TelefoneEdicaoViewModel : ViewModelBase
    {
        /// <summary>
        /// Chooses between appending a new record and rewriting an existing one in SalvarCommand.
        /// </summary>
        private bool isNovoRegistro;
        /// <summary>
        /// The contact passed in. Its Nome and Numero seed the fields, and its Id finds the stored
        /// record to edit or delete.
        /// </summary>
        private Telefone tel;
        /// <summary>
        /// Key of the Properties entry that holds the record text.
        /// </summary>
        private string propriedade;

        public string Nome
        {
            get { return GetValue<string>("Nome"); }
            // ',' and ';' separate the stored records and their fields, so a name drops them.
            set { SetValue(value?.Replace(",", "").Replace(";", ""), "Nome"); }
        }

        public string Telefone
        {
            get { return GetValue<string>("Telefone"); }
            // Every assignment passes through PhoneFormat, including the first one in the
            // constructor.
            set { SetValue(value.PhoneFormat(), "Telefone"); }
        }

        public TelefoneEdicaoViewModel(Page page, bool isNovoRegistro, Telefone telefone, string propriedade) : base(page)
        {
            this.isNovoRegistro = isNovoRegistro;
            this.tel = telefone;
            this.propriedade = propriedade;
            Nome = telefone.Nome;
            Telefone = telefone.Numero;
        }

        public Command SalvarCommand => new Command(() =>
        {
            // Both fields are required. Null, empty or whitespace-only values stop the save with
            // an error alert.
            if ((Nome == null || Telefone == null) || (Nome.Trim().Equals("") || Telefone.Trim().Equals("")))
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = "Erro",
                    Message = "Nome e Telefone são obrigatórios.",
                    OkText = "Fechar"
                });
            }
            else
            {
                string peopleNumbers = "";
                // A missing key starts the record text empty, so the first record still begins
                // with a comma.
                if (Application.Current.Properties.ContainsKey(propriedade))
                {
                    peopleNumbers = Application.Current.Properties[propriedade].ToString();
                }

                if (isNovoRegistro)
                {
                    // The counter must already exist and hold an integer, otherwise this line
                    // throws. For example, a counter of "4" gives the new record id 5 and saves
                    // "5" back.
                    var numero = int.Parse(Application.Current.Properties["ContadorTelefone"].ToString());
                    numero++;
                    Utilidades.AdicionaPropriedade("ContadorTelefone", numero.ToString());
                    // For example, id 5 appends ",5;Nome;Número" to whatever text is already
                    // stored.
                    peopleNumbers = peopleNumbers + "," + numero + ";" + Nome + ";" + Telefone;
                    Utilidades.AdicionaPropriedade(propriedade, peopleNumbers);
                    Navigation.PopAsync();
                    UserDialogs.Instance.Toast("Telefone adicionado com sucesso.");
                }
                else
                {
                    // Edita telefone contato
                    var tels = Application.Current.Properties[propriedade].ToString().Split(',');
                    // Every record whose id matches is rewritten, and each write stores the whole
                    // updated text.
                    foreach (var item in tels)
                    {
                        if (!item.Equals(""))
                        {
                            var tel = item.Split(';');
                            // Only well-formed records with three non-empty fields are matched; a
                            // number containing ',' or ';' would split wrongly.
                            if (tel.Length == 3 && !tel[0].Equals("") && !tel[1].Equals("") && !tel[2].Equals(""))
                            {
                                // int.Parse throws if a stored id is not numeric.
                                if (int.Parse(tel[0].ToString()) == this.tel.Id)
                                {
                                    String insert = tel[0] + ";" + Nome + ";" + Telefone;
                                    // Every record follows a comma, so matching it with its comma
                                    // keeps a record whose text ends the same way untouched.
                                    String result = (Application.Current.Properties[propriedade].ToString().Replace("," + item, "," + insert));
                                    Utilidades.AdicionaPropriedade(propriedade, result);
                                }
                            }
                        }
                    }
                    // The page closes and the toast shows even when no record matched.
                    Navigation.PopAsync();
                    UserDialogs.Instance.Toast("Telefone alterado com sucesso.");
                }
            }
        });

        public Command ExcluirCommand => new Command(async () =>
        {
            var answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                Title = "Excluir",
                Message = "Você tem certeja que deseja excluir o telefone?",
                OkText = "Sim",
                CancelText = "Não"
            });
            if (answer)
            {
                // Read through the indexer, so this throws if the key is missing.
                var tels = Application.Current.Properties[propriedade].ToString().Split(',');
                foreach (var item in tels)
                {
                    if (!item.Equals(""))
                    {
                        var tel = item.Split(';');
                        if (tel.Length == 3 && !tel[0].Equals("") && !tel[1].Equals("") && !tel[2].Equals(""))
                        {
                            if (int.Parse(tel[0].ToString()) == this.tel.Id)
                            {
                                // Matched with its leading comma, as in the edit, which is kept
                                // behind; the empty-item checks skip it later.
                                String result = (Application.Current.Properties[propriedade].ToString().Replace("," + item, ","));
                                Utilidades.AdicionaPropriedade(propriedade, result);
                            }
                        }
                    }
                }
                // Like the edit, this closes and confirms even when no record matched.
                await Navigation.PopAsync();
                UserDialogs.Instance.Toast("Telefone excluído com sucesso.");
            }
        });
    }
}
