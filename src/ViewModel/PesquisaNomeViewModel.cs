/*
 * Lets the user search nodes by name and open a node's list of waiting tickets. The constructor
 * copies into Lista and NosEncontrados every node of Utilidades.ListaNos that passes the selection
 * check, or all of them when Utilidades.Selecionados is null, and then sorts the results.
 * RefreshCommand rebuilds NosEncontrados from Lista using the search text and sorts again.
 * ListagemSenhasCommand sends a websocket request, and its reply either pushes a ListagemSenhas
 * page or shows an alert.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZendeVik.Util;
using ZendeVik.Model;
using ZendeVik.View;
using Newtonsoft.Json;
using ZendeVik.Enum;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;

namespace ZendeVik.ViewModel
{
    public class PesquisaNomeViewModel : ViewModelBase
    {
        private Page page;

        public string Pesquisa
        {
            get { return GetValue<string>("Pesquisa"); }
            set { SetValue(value, "Pesquisa"); }
        }


        /// <summary>
        /// Base set for every search. Searches never add to or remove from it. After an empty
        /// search NosEncontrados is this same list object, so sorting the results also reorders
        /// Lista.
        /// </summary>
        public List<Nivel> Lista { get; set; }
        /// <summary>
        /// Current results. Assigning goes through SetValue, so the view sees each new list.
        /// </summary>
        public List<Nivel> NosEncontrados
        {
            get { return GetValue<List<Nivel>>("NosEncontrados"); }
            set { SetValue(value, "NosEncontrados"); }
        }

        public PesquisaNomeViewModel(Page page) : base(page)
        {
            this.page = page;
            Lista = new List<Nivel>();
            NosEncontrados = new List<Nivel>();
            foreach (var item in Utilidades.ListaNos)
            {
                // A null selection means no filter is active, so every node is kept.
                if (Utilidades.Selecionados == null || Utilidades.VerificaNivelSelecionado(item))
                {
                    Lista.Add(item);
                    NosEncontrados.Add(item);
                }
            }
            OrdenaNos();
        }
        public Command RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Only a null or zero-length search restores the full list. Any other text
                    // filters, even text made only of spaces.
                    if (Pesquisa != null && Pesquisa.Length > 0)
                    {
                        // Both sides are upper-cased and stripped of accents, so "sao" matches
                        // "São Paulo". The match is a substring test, not a prefix test. A node
                        // without a name never matches.
                        NosEncontrados = Lista.FindAll(x => x.Nome != null && Utilidades.RemoveAcentos(x.Nome.ToUpper()).Contains(Utilidades.RemoveAcentos(Pesquisa.ToUpper())));
                    }
                    else
                    {
                        // This assigns the same object, not a copy, so the sort below also sorts
                        // Lista.
                        NosEncontrados = Lista;
                    }
                    // FindAll keeps Lista's current order, so each new result list is sorted again
                    // here.
                    OrdenaNos();
                });
            }
        }

        public Command<Nivel> IrParaNivelCommand => new Command<Nivel>((nivel) => IrParaNivel(nivel));
        private void OrdenaNos()
        {
            // Nameless nodes sort first, and the rest follow string.CompareTo. For example null,
            // "beta", "Alfa" becomes null, "Alfa", "beta".
            NosEncontrados.Sort((x, y) => (x.Nome == null && y.Nome == null) ? 0 : (x.Nome == null ? -1 : (y.Nome == null ? 1 : x.Nome.CompareTo(y.Nome))));
        }

        public Command<Nivel> ListagemSenhasCommand =>
            new Command<Nivel>(async nivel =>
            {
                // Runs with the raw reply text. Any exception while parsing or reading it,
                // including a reply without Response, ends in the connection alert below.
                var result = new System.Action<string>(res =>
                {
                    try
                    {
                        ListagemSenha listagemSenha = JsonConvert.DeserializeObject<ListagemSenha>(res);
                        if (listagemSenha.Response.Lista != null && listagemSenha.Response.Lista.Count > 0)
                        {
                            // Navigation is marshalled to the UI thread because the push happens
                            // inside the reply callback.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Navigation.PushAsync(new ListagemSenhas(listagemSenha, nivel));
                            });
                        }
                        else
                        {
                            string tipoNivel = "";
                            // Any type other than "unidade" is worded as a section in the message.
                            if (nivel.Tipo == "unidade")
                            {
                                tipoNivel = "unidade.";
                            }
                            else
                            {
                                tipoNivel = "seção.";
                            }
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Message = "Não há senhas em espera nesta " + tipoNivel
                                ,
                                OkText = "Fechar"
                            });
                        }
                    }
                    catch (System.Exception)
                    {
                        UserDialogs.Instance.Alert(new AlertConfig
                        {
                            Title = "",
                            Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                            OkText = "Fechar"
                        });
                    }
                });
                JObject json;
                // A unit is sent as its own id with section 0. Any other node is sent as a section
                // under its parent. For example, section 7 under unit 3 gives id_unidade 3 and
                // id_secao 7.
                if (nivel.Tipo == "unidade")
                {
                    json = new JObject(
                        new JProperty("tipo", "listagemSenha"),
                        new JProperty("id_unidade", nivel.Id),
                        new JProperty("id_secao", 0)
                    );
                }
                else
                {
                    json = new JObject(
                        new JProperty("tipo", "listagemSenha"),
                        new JProperty("id_unidade", nivel.IdPai),
                        new JProperty("id_secao", nivel.Id)
                    );
                }
                await MensagemWebsocket(json, result, null, null);
            });
    }
}
