/*
 * Carries one entity's status snapshot as settable properties: identity and contact text plus
 * counters and timings.
 */
namespace ZendeVik.Model
{
    public class SituacaoResponse
    {
        /// <summary>
        /// With no constructor, unset strings stay null and unset numbers read 0, so a missing
        /// figure looks the same as a real zero.
        /// </summary>
        public string Nome { get; set; }
        public int Id { get; set; }
        public int Atendimentos { get; set; }
        public int SenhasCanceladas { get; set; }
        public int EsperaReal { get; set; }
        public int Tme { get; set; }
        public int Tmpe { get; set; }
        public int SenhasAtendidas { get; set; }
        public int SenhasNaFila { get; set; }
        public int EmAtendimento { get; set; }
        public int Tma { get; set; }
        public int GuichesSuspensos { get; set; }
        /// <summary>
        /// GuichesSuspensos, GuichesAtendendo and GuichesLogados are separate counters, and nothing
        /// here keeps them consistent with each other.
        /// </summary>
        public int GuichesAtendendo { get; set; }
        public int TotalSenhasCongeladas { get; set; }
        public int Tmc { get; set; }
        public int MaxCongelamento { get; set; }
        public int SenhasDescongeladas { get; set; }
        public int AtendimentoReal { get; set; }
        public int GuichesLogados { get; set; }
        public string Telefone { get; set; }
        public string NomeResponsavel { get; set; }
        public int SenhasFinalizadas { get; set; }
        public int SenhasNaoAtendidas { get; set; }
        public int ClientesAtendidos { get; set; }
        /// <summary>
        /// TmaReal is the only fractional figure; every other count and timing here is a whole int.
        /// </summary>
        public double TmaReal { get; set; }
        public int TmaEfetivo { get; set; }
        public int TmeEfetivo { get; set; }

    }
}
