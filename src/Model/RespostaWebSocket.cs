/*
 * Reads only the "correlationId" key from a websocket reply.
 */
using Newtonsoft.Json;

namespace ZendeVik.Model
{
    public class RespostaWebSocket
    {
        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }
    }
}
