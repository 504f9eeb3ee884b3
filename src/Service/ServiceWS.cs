/*
 * Requests an access token by posting the user name and password as a JSON object to the token
 * endpoint. The base address comes from an environment variable, with a fixed fallback. A 200
 * reply is deserialized into a login response and its access token is returned; an empty body
 * yields the token of a new, unfilled response. A 401 reaches the caller as
 * UnauthorizedAccessException with a credentials message, a timeout as a connection message, and
 * any other status is wrapped with a service-error prefix.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.Model;
using ZendeVik.Util;
using Xamarin.Forms;

namespace ZendeVik.Service
{
    class ServiceWS
    {
        private static readonly string EnderecoBase = Environment.GetEnvironmentVariable("ZENDEVIK_API") ?? "https://www.live-api.example/api/";

        public static async Task<string> BuscaToken(String usuario, String senha)
        {
            try
            {
                var url = EnderecoBase + "requiretoken";
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);

                JObject body = new JObject(new JProperty("usuario", usuario), new JProperty("senha", senha));

                using var response = await client.PostAsync(url, new StringContent(body.ToString()));

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                    RespostaLogin respostaLogin = new RespostaLogin();

                    if (!content.Equals(""))
                    {
                        respostaLogin = JsonConvert.DeserializeObject<RespostaLogin>(content);
                    }

                    return respostaLogin.AccessToken;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedAccessException("Usuário e/ou senha inválidos.");
                }
                else
                {
                    throw new Exception("");
                }
            }
            catch (TaskCanceledException)
            {
                // HttpClient cancels a request that runs past the 30-second limit, and that
                // cancellation surfaces here as TaskCanceledException.
                throw new Exception("Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.");
            }
            catch (UnauthorizedAccessException e)
            {
                throw new UnauthorizedAccessException(e.Message);
            }
            catch (Exception e)
            {
                throw new Exception("Erro no consumo do serviço: " + e);
            }
        }
    }
}
