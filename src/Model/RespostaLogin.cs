/*
 * Receives the "access-token" JSON value into AccessToken.
 */
using Newtonsoft.Json;

namespace ZendeVik.Model
{
    public class RespostaLogin
    {
        [JsonProperty("access-token")]
        public string AccessToken { get; set; }
    }
}
