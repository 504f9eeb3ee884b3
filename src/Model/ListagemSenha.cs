/*
 * Models a ticket listing response whose items map snake_case JSON keys onto properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace ZendeVik.Model
{
    public class ListagemSenha
    {
        public string CorrelationId { get; set; }
        public ListagemSenhaResponse Response { get; set; }
    }

    public class ListagemSenhaResponseItem
    {
        [JsonProperty("nome_secao")]
        public string NomeSecao { get; set; }

        [JsonProperty("nome_unidade")]
        public string NomeUnidade { get; set; }

        [JsonProperty("numero_senha")]
        public string NumeroSenha { get; set; }

        /// <summary>
        /// An int, so a missing wait time reads 0.
        /// </summary>
        [JsonProperty("tempo_espera_real")]
        public int TempoEsperaReal { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute and nothing in this file fills it; it sits beside the raw
        /// int TempoEsperaReal.
        /// </summary>
        public string TempoEsperaRealFormatado { get; set; }
    }

    public class ListagemSenhaResponse
    {
        public List<ListagemSenhaResponseItem> Lista { get; set; }
    }
}
