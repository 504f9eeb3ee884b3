/*
 * Gives each level, empresa to atendente, a shared lowercase string name.
 */
using System;

namespace ZendeVik.Enum
{
    public static class NivelEnum
    {
        /// <summary>
        /// These are static fields, not constants, so they can't serve as switch case labels.
        /// </summary>
        public static string Empresa = "empresa";
        public static string Pais = "pais";
        public static string Regiao = "regiao";
        public static string Estado = "estado";
        public static string Regional = "regional";
        public static string Cidade = "cidade";
        public static string Unidade = "unidade";
        public static string Secao = "secao";
        public static string Atendente = "atendente";
    }
}
