/*
 * Three content kinds numbered from 1, so the default value 0 matches none of them.
 */
using System;
namespace ZendeVik.Enum
{
    public enum TipoConteudoEnum
    {
        Quantidade = 1,
        Tempo = 2,
        Porcentagem = 3
    }
}
