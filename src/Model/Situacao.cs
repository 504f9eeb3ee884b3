/*
 * Wraps a correlation id and a SituacaoResponse payload.
 */
using Newtonsoft.Json;

namespace ZendeVik.Model
{
    public class Situacao
    {
        public string CorrelationId { get; set; }
        public SituacaoResponse Response { get; set; }
    }
}
