/*
 * Base for view models: stores bindable values in a name-keyed dictionary, raises PropertyChanged
 * only on real changes, and forwards the page's Appearing and Disappearing events to overridable
 * hooks. Server requests go out as JSON over a shared websocket, each carrying a correlationId;
 * the reply arrives as a MessagingCenter message named by that id, which runs the caller's
 * callbacks, cancels the timeout and hides the loading dialog. MensagemWebsocket adds the profile
 * id, retries once and turns a second failure into an alert, and IrParaNivel builds on it to open
 * a level and rebuild the app's root page.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.Model;
using ZendeVik.Service;
using ZendeVik.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public INavigation Navigation { get; }
        Page page;

        public event PropertyChangedEventHandler PropertyChanged;

        Dictionary<string, object> properties = new Dictionary<string, object>();

        public ViewModelBase(Page page)
        {
            // A null page is accepted; Navigation then stays null and neither hook is ever called.
            if (page != null)
            {
                this.page = page;
                Navigation = page.Navigation;
                page.Appearing += ViewIsAppearing;
                page.Disappearing += ViewIsDisappearing;
            }
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetValue<T>(T value, [CallerMemberName]string propertyName = null)
        {
            // The first write seeds default(T), so first setting a default value, such as null for
            // a string, leaves the entry unchanged and raises no event.
            if (!properties.ContainsKey(propertyName))
                properties.Add(propertyName, default(T));

            var initValue = GetValue<T>(propertyName);
            var areEqual = EqualityComparer<T>.Default.Equals(initValue, value);

            if (!areEqual)
            {
                properties[propertyName] = value;
                OnPropertyChanged(propertyName);
            }
        }

        protected T GetValue<T>([CallerMemberName]string propertyName = null)
        {
            // Unset names read as default(T); a value stored as a different type makes the cast
            // throw.
            if (!properties.ContainsKey(propertyName))
                return default(T);
            return (T)properties[propertyName];
        }

        public async Task MensagemWebsocket(JObject json, Action<string> acao, Func<string, Task> func = null, Func<string, Task> timeoutHandler = null)
        {
            try
            {
                // A profile Id of 0 counts as no profile, so the field is left out.
                if (Utilidades.Perfil != null && Utilidades.Perfil.Id != default(int))
                    json.Add("idPerfilZendeVik", Utilidades.Perfil.Id);

                await EnviaMensagemWebsocket(json, acao, func, timeoutHandler);
            }
            catch (Exception ex)
            {
                // The retry reuses the same JObject, which already holds idPerfilZendeVik, and
                // does not add it again, so JObject.Add never meets a duplicate name here.
                try
                {
                    await EnviaMensagemWebsocket(json, acao, func, timeoutHandler);
                }
                catch (Exception exc)
                {
                    // After the second failure the error is only shown to the user; the caller
                    // sees a normal completion.
                    UserDialogs.Instance.Alert(
                        new AlertConfig
                        {
                            Title = "",
                            Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                            OkText = "Fechar"
                        }
                    );
                }
            }
        }

        private async Task EnviaMensagemWebsocket(JObject json, Action<string> acao, Func<string, Task> func = null, Func<string, Task> timeoutHandler = null)
        {
            // Each attempt gets its correlation id from ConectaWebsocket, so the retry asks for
            // one again.
            var correlationId = await SocketManager.ConectaWebsocket();

            // Removed first because JObject.Add throws on a duplicate name, which a retried
            // request would otherwise hit.
            json.Remove("correlationId");
            json.Add(new JProperty("correlationId", correlationId));

            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            // Subscribing before sending means a reply that arrives quickly still finds its
            // listener.
            MessagingCenter.Subscribe<string>(this, correlationId, async (resultSituacao) =>
            {
                try
                {
                    // Unsubscribing first makes the handler run at most once per id, and the
                    // cancel signals the token that was handed to the timeout.
                    MessagingCenter.Unsubscribe<string>(this, correlationId);
                    tokenSource.Cancel();

                    // acao runs before func is awaited; an exception from either ends in the alert
                    // below, and the finally block hides the loading dialog in every case.
                    acao?.Invoke(resultSituacao);

                    if (func != null)
                        await func(resultSituacao);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Alert(
                            new AlertConfig
                            {
                                Title = "",
                                Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                                OkText = "Fechar"
                            }
                        );
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.HideLoading();
                    });
                }
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                // Shown only after the listener exists; the reply handler or the failure path
                // below hides it again.
                UserDialogs.Instance.ShowLoading("Por favor, aguarde...");
            });

            try
            {
                await SocketManager.SendMessageAsync(json);

                // Started only after a successful send, with the same token source the reply
                // handler cancels, plus the page, this view model and the optional timeoutHandler.
                new SocketManagerTimeout().Timeout(correlationId, ct, tokenSource, page, this, timeoutHandler);
            }
            catch (Exception ex)
            {
                // No reply can come for a request that was not sent, so its listener goes too.
                MessagingCenter.Unsubscribe<string>(this, correlationId);

                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                });

                // Matched on the message text: when the peer dropped the connection, the shared
                // client is disposed before rethrowing. Both branches rethrow, so the retry in
                // MensagemWebsocket runs and calls ConectaWebsocket again.
                if (ex.Message.Contains("The remote party closed the WebSocket connection without completing the close handshake."))
                {
                    SocketManager.client.Dispose();
                    throw ex;
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// As async void it cannot be awaited by callers, so failures while building and sending
        /// the request are caught here and shown as a connection alert.
        /// </summary>
        public async void IrParaNivel(Nivel nivel)
        {
            try
            {
                Action<string> acao = (string result) =>
                {
                    var situacao = JsonConvert.DeserializeObject<Situacao>(result);

                    // Data counts as present when any counter is positive; for example, a level
                    // whose only non-zero figure is SenhasNaFila = 1 opens, while one with all
                    // zeros shows the "no data" alert.
                    if (situacao.Response.AtendimentoReal > 0 ||
                    situacao.Response.Atendimentos > 0 ||
                    situacao.Response.EmAtendimento > 0 ||
                    situacao.Response.EsperaReal > 0 ||
                    situacao.Response.GuichesAtendendo > 0 ||
                    situacao.Response.GuichesLogados > 0 ||
                    situacao.Response.MaxCongelamento > 0 ||
                    situacao.Response.SenhasAtendidas > 0 ||
                    situacao.Response.SenhasCanceladas > 0 ||
                    situacao.Response.TotalSenhasCongeladas > 0 ||
                    situacao.Response.SenhasDescongeladas > 0 ||
                    situacao.Response.SenhasNaFila > 0 ||
                    situacao.Response.GuichesSuspensos > 0 ||
                    situacao.Response.Tmc > 0 ||
                    situacao.Response.Tma > 0 ||
                    situacao.Response.Tme > 0 ||
                    situacao.Response.Tmpe > 0 ||
                    situacao.Response.SenhasNaoAtendidas > 0 ||
                    situacao.Response.SenhasFinalizadas > 0 ||
                    situacao.Response.ClientesAtendidos > 0 ||
                    situacao.Response.TmaReal > 0.0 ||
                    situacao.Response.TmaEfetivo > 0 ||
                    situacao.Response.TmeEfetivo > 0)
                    {
                        Utilidades.RemovePropriedade("UltimaTela");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UltimaTela u = null;

                            // The stored parent prefers IdPaiAnterior over IdPai; with neither
                            // set, the entry has no parent. nivel.Id must have a value, or .Value
                            // throws.
                            if (nivel.IdPaiAnterior.HasValue)
                                u = new UltimaTela(nivel.Id.Value, nivel.Tipo, nivel.IdPaiAnterior.Value);
                            else if (nivel.IdPai.HasValue)
                                u = new UltimaTela(nivel.Id.Value, nivel.Tipo, nivel.IdPai.Value);
                            else
                                u = new UltimaTela(nivel.Id.Value, nivel.Tipo);

                            // The chosen level is saved as JSON under "UltimaTela" before the root
                            // page is replaced.
                            Utilidades.AdicionaPropriedade("UltimaTela", JsonConvert.SerializeObject(u));

                            // Replaces MainPage with a new navigation stack instead of pushing
                            // onto the current one. The root gets an empty Situacao, so it fetches
                            // its own figures instead of showing the target level's.
                            var navigationPage = new NavigationPage(new View.Home(new Situacao(), Utilidades.NivelRoot, null, true))
                            {
                                BarBackgroundColor = Color.FromHex("#1a5f89"),
                                BarTextColor = Color.White
                            };

                            Application.Current.MainPage = navigationPage;
                        });
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(
                            new AlertConfig
                            {
                                Title = "Erro",
                                Message = "Não há dados para este nível.",
                                OkText = "Fechar"
                            }
                        );
                    }
                };

                // Asks the server for the level's situation by its type and id.
                var requestFilitrar = new JObject(
                    new JProperty("tipo", "situacao"),
                    new JProperty("nivel", nivel.Tipo),
                    new JProperty("idPesquisa", nivel.Id)
                );

                // A "secao" level also needs its unit, IdPaiAnterior if set, else IdPai; with both
                // null, .Value throws and the catch below shows the connection alert.
                if (nivel.Tipo.Equals("secao"))
                {
                    int idPai = nivel.IdPaiAnterior ?? nivel.IdPai.Value;

                    requestFilitrar.Add(new JProperty("idUnidade", idPai));
                }

                // acao runs later from the reply handler, not as part of this await.
                await MensagemWebsocket(requestFilitrar, acao);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert(
                        new AlertConfig
                        {
                            Title = "",
                            Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                            OkText = "Fechar"
                        }
                    );
            }
        }
    }
}
