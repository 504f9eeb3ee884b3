/*
 * Raises a request timeout. Timeout blocks a thread-pool task for 60 seconds and, unless the token
 * was cancelled meanwhile, drops the MessagingCenter subscription named by the correlation id,
 * hides the loading dialog, shows an alert on the main thread and calls the optional handler.
 * Teste cancels and disposes a token source and clears the caller's reference.
 */
using ZendeVik.Model;
using ZendeVik.Util;
using Xamarin.Forms;
using System;

namespace ZendeVik.Service
{
    public class SocketManagerTimeout
    {
        public async void Timeout(string correlationId, System.Threading.CancellationToken ct, System.Threading.CancellationTokenSource tokenSource, Page page, Object subscriber, Func<string, System.Threading.Tasks.Task> timeoutHandler = null)
        {
            try
            {
                // If ct is already cancelled, StartNew skips the delegate and the await throws,
                // which the catch only logs; tokenSource is then not disposed here.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Cancellation does not interrupt Sleep, so a cancelled wait still holds its
                    // thread the full 60000 ms and then only skips the alert.
                    System.Threading.Thread.Sleep(60000);
                    if (!ct.IsCancellationRequested)
                    {
                        MessagingCenter.Unsubscribe<string>(subscriber, correlationId);
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("", "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.", "Fechar");
                            if (timeoutHandler != null)
                            {
                                timeoutHandler("");
                            }
                        });
                    }
                    // This runs whether or not the alert fired, so the source passed in is
                    // disposed once the wait ends.
                    tokenSource.Dispose();
                }, ct);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public void Teste(ref System.Threading.CancellationTokenSource tokenSource)
        {
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = null;
        }
    }
}
