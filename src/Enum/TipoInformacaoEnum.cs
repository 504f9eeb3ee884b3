/*
 * Lists twenty-three kinds of information, numbered 0 through 22 with explicit int values, so each
 * member keeps its number even if members are reordered.
 */
using System;
namespace ZendeVik.Enum
{
    public enum TipoInformacaoEnum : int
    {
        /// <summary>
        /// Zero is the enum default, so an unset value reads as AtendimentoReal.
        /// </summary>
        AtendimentoReal = 0,
        Atendimentos = 1,
        EmAtendimento = 2,
        EsperaReal = 3,
        GuichesAtendendo = 4,
        GuichesLogados = 5,
        MaxCongelamento = 6,
        SenhasAtendidas = 7,
        SenhasCanceladas = 8,
        TotalSenhasCongeladas = 9,
        SenhasDescongeladas = 10,
        SenhasNaFila = 11,
        GuichesSuspensos = 12,
        Tmc = 13,
        Tma = 14,
        Tme = 15,
        Tmpe = 16,
        SenhasNaoAtendidas = 17,
        SenhasFinalizadas = 18,
        ClientesAtendidos = 19,
        TmaReal = 20,
        TmaEfetivo = 21,
        TmeEfetivo = 22
    }
}
