/*
 * Describes a breakdown response: Extratificar wraps a correlation id and an ExtratificarResponse
 * whose Lista holds ExtratificarResponseItem rows. Each row carries Id and Nome, plus counters,
 * times and attendant details.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace ZendeVik.Model
{

    public class Extratificar
    {
        public string CorrelationId { get; set; }
        public ExtratificarResponse Response { get; set; }
    }

    /// <summary>
    /// No property here has a JsonProperty attribute, so Newtonsoft binds keys by property name,
    /// ignoring case. Missing keys leave ints at 0 and strings at null, so a 0 cannot be told apart
    /// from an absent value.
    /// </summary>
    public class ExtratificarResponseItem
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int AtendimentoReal { get; set; }
        public int Atendimentos { get; set; }
        public int EmAtendimento { get; set; }
        public int EsperaReal { get; set; }
        public int GuichesAtendendo { get; set; }
        public int GuichesLogados { get; set; }
        public int GuichesCadastrados { get; set; }
        public int MaxCongelamento { get; set; }
        public int SenhasAtendidas { get; set; }
        public int SenhasCanceladas { get; set; }
        public int TotalSenhasCongeladas { get; set; }
        public int SenhasDescongeladas { get; set; }
        public int SenhasNaFila { get; set; }
        public int GuichesSuspensos { get; set; }
        public int Tmc { get; set; }
        public int Tma { get; set; }
        public int Tme { get; set; }
        public int Tmpe { get; set; }
        public int SenhasFinalizadas { get; set; }
        public int SenhasNaoAtendidas { get; set; }
        public int ClientesAtendidos { get; set; }
        public int TmaReal { get; set; }
        public int TmaEfetivo { get; set; }
        public int TmeEfetivo { get; set; }
        public int IdAtendente { get; set; }
        public string NomeAtendente { get; set; }
        public string Telefone { get; set; }
        public string NomeResponsavel { get; set; }
        public int TempoAtendimento { get; set; }
    }

    public class ExtratificarResponse
    {
        /// <summary>
        /// Null, not empty, when the payload has no list.
        /// </summary>
        public List<ExtratificarResponseItem> Lista { get; set; }
    }
}
