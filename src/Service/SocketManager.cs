/*
 * Holds one shared WebSocket and connects it to an address ending in the stored token. An endless
 * background loop then reassembles each incoming message and publishes text messages through
 * MessagingCenter under their CorrelationId. ConectaWebsocket is the entry point: when the socket
 * is not open it replaces it, fetches a new token with the stored credentials, stores it under
 * token and connects. It then returns the next value of a shared counter as text, and a subscriber
 * using that text as the message name receives messages whose CorrelationId matches.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.Model;
using ZendeVik.Util;
using Xamarin.Forms;

namespace ZendeVik.Service
{
    class SocketManager
    {
        /// <summary>
        /// ConectaWebsocket replaces this with a new instance, so read the field each time rather
        /// than keeping the reference.
        /// </summary>
        public static ClientWebSocket client = new ClientWebSocket();
        public static int CorrelationId = 0;
        private static readonly string url = Environment.GetEnvironmentVariable("ZENDEVIK_WS") ?? "wss://www.live-api.example/connect/";
        public static async Task<string> ConnectToServerAsync()
        {
            await client.ConnectAsync(new Uri(url + Application.Current.Properties["token"].ToString()), CancellationToken.None);
            // The lambda is async, so StartNew returns a task of a task. Awaiting it finishes at
            // the lambda's first await, and the method returns while the read loop keeps running
            // until ReadMessage throws.
            await Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    await ReadMessage();
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            return "";
        }

        private static async Task<string> ReadMessage()
        {
            try
            {
                // Fragments are read into this 8192-byte buffer and appended to the stream until
                // EndOfMessage, so a 20000-byte message arrives as 8192, 8192 and 3616 bytes.
                var buffer = new ArraySegment<byte>(new byte[8192]);
                WebSocketReceiveResult result = null;

                using (var ms = new MemoryStream())
                {
                    do
                    {
                        result = await client.ReceiveAsync(buffer, CancellationToken.None);
                        ms.Write(buffer.Array, buffer.Offset, result.Count);
                    }
                    while (!result.EndOfMessage);

                    ms.Seek(0, SeekOrigin.Begin);

                    // Binary and close frames are read to their end but not published.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        using (var reader = new StreamReader(ms, Encoding.UTF8))
                        {
                            string response = "";
                            string line = "";
                            while ((line = reader.ReadLine()) != null)
                            {
                                response += line;
                            }
                            RespostaWebSocket jsonResposta = JsonConvert.DeserializeObject<RespostaWebSocket>(response);
                            // The raw JSON is the sender and the CorrelationId is the message
                            // name, so subscribers register with sender type string and that id.
                            MessagingCenter.Send(response, jsonResposta.CorrelationId);
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static Task SendMessageAsync(JObject json)
        {
            try
            {
                var messageBytes = Encoding.UTF8.GetBytes(json.ToString());
                var segment = new ArraySegment<byte>(messageBytes);
                return client.SendAsync(segment, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private static async Task<string> Ping()
        {
            try
            {
                var messageBytes = Encoding.UTF8.GetBytes("");
                var segment = new ArraySegment<byte>(messageBytes);
                await client.SendAsync(segment, WebSocketMessageType.Text, true, CancellationToken.None);

                return "";
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                return "";
            }
        }

        public static async Task<string> ConectaWebsocket()
        {
            try
            { 
                if (client.State != WebSocketState.Open)
                {
                    client.Dispose();
                    client = new ClientWebSocket();

                    // A missing usuario or senha property makes BuscaPropriedade return null, and
                    // ToString on it throws before any request is made.
                    var token = await ServiceWS.BuscaToken(Utilidades.BuscaPropriedade("usuario").ToString(), Utilidades.BuscaPropriedade("senha").ToString());

                    if (!token.Equals(""))
                    {
                        Utilidades.AdicionaPropriedade("token", token);
                        await ConnectToServerAsync();
                    }
                    else
                    {
                        throw new Exception("Erro ao efetuar autenticação. Tente novamente mais tarde.");
                    }
                }

                // Incremented on every call, whether or not a reconnect happened, and never reset;
                // the first call returns 1.
                CorrelationId++;

                return CorrelationId + "";
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
