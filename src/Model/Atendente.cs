/*
 * Holds an attendant list response: Atendente wraps a correlation id and an AtendenteResponse
 * whose Lista has one AtendenteResponseItem per attendant.
 */
using System.Collections.Generic;

namespace ZendeVik.Model
{
    public class Atendente
    {
        public string CorrelationId { get; set; }
        public AtendenteResponse Response { get; set; }
    }

    public class AtendenteResponse {
        /// <summary>
        /// Null, not empty, when the response carries no list.
        /// </summary>
        public List<AtendenteResponseItem> Lista { get; set; }
    }

    public class AtendenteResponseItem
    {
        /// <summary>
        /// Every numeric field is an int, so a value missing from the payload reads 0.
        /// HorarioPrimeiroLogin is a string, while PrimeiroLogin and UltimoLogout are ints.
        /// </summary>
        public int Atendimentos { get; set; }
        public string HorarioPrimeiroLogin { get; set; }
        public int Congelamentos { get; set; }
        public int IdAtendente { get; set; }
        public int NivelAvaliacao { get; set; }
        public string NomeAtendente { get; set; }
        public int Nota { get; set; }
        public int NotaMaxima { get; set; }
        public int PrimeiroLogin { get; set; }
        public string Telefone { get; set; }
        public int TempoAtendimento { get; set; }
        public int TempoSuspensao { get; set; }
        public int Tma { get; set; }
        public int TotalBom { get; set; }
        public int TotalOtimo { get; set; }
        public int TotalRegular { get; set; }
        public int TotalRuim { get; set; }
        public int TotalSuspensao { get; set; }
        public int UltimoLogout { get; set; }
    }
}
