/*
 * Tests for the level rules in Utilidades, which read static state (Filtro, Selecionados,
 * ListaNos). Each test assigns that state just before its assertions, so an assertion depends on
 * the most recent assignment above it. The tests move down and up the hierarchy, check which
 * levels are active, check selection per level type, and look up nodes.
 */
using System.Collections.Generic;
using Xunit;
using ZendeVik.Model;
using ZendeVik.Util;

namespace ZendeVik.Tests
{
    /// <summary>As regras de nível de Utilidades, que leem o Filtro e os Selecionados do perfil.</summary>
    public class UtilidadesTests
    {
        /// <summary>
        /// Builds a filter where every flag is true except the one named, so exactly one level is
        /// hidden.
        /// </summary>
        static AcessoFiltro TodosMenos(string oculto) => new AcessoFiltro
        {
            Pais = oculto != "pais", Regiao = oculto != "regiao", Estado = oculto != "estado",
            Regional = oculto != "regional", Cidade = oculto != "cidade", Unidade = oculto != "unidade"
        };

        [Fact]
        public void NivelAbaixoPulaOsNiveisQueOFiltroOculta()
        {
            // A null filter hides nothing, so estado steps straight down to regional.
            Utilidades.Filtro = null;
            Assert.Equal("pais", Utilidades.VerificaNivelAbaixo("empresa"));
            Assert.Equal("regional", Utilidades.VerificaNivelAbaixo("estado"));
            Assert.Equal("atendente", Utilidades.VerificaNivelAbaixo("secao"));
            // The lowest level has nothing below it and returns an empty string.
            Assert.Equal("", Utilidades.VerificaNivelAbaixo("atendente"));

            Utilidades.Filtro = TodosMenos("regional");
            Assert.Equal("cidade", Utilidades.VerificaNivelAbaixo("estado"));

            // A new filter leaves every flag at its default, so empresa skips all six filtered
            // levels and lands on secao.
            Utilidades.Filtro = new AcessoFiltro();
            Assert.Equal("secao", Utilidades.VerificaNivelAbaixo("empresa"));
        }

        [Fact]
        public void NivelAcimaSobeUmTipoSemOlharOFiltro()
        {
            // Cidade is hidden here, but the next assertion still returns it.
            Utilidades.Filtro = TodosMenos("cidade");
            Assert.Equal("cidade", Utilidades.GetNivelSuperior("unidade"));
            Assert.Equal("unidade", Utilidades.GetNivelSuperior("secao"));
            Assert.Equal("empresa", Utilidades.GetNivelSuperior("pais"));
            Assert.Equal("", Utilidades.GetNivelSuperior("empresa"));
        }

        [Fact]
        public void NivelAtivoSegueOFiltroESecaoEstaSempreAtiva()
        {
            Utilidades.Filtro = null;
            Assert.True(Utilidades.VerificaNivelAtivo("regional"));

            Utilidades.Filtro = TodosMenos("regional");
            Assert.False(Utilidades.VerificaNivelAtivo("regional"));
            Assert.True(Utilidades.VerificaNivelAtivo("cidade"));
            // Secao has no flag in AcessoFiltro and stays active even though the filter is set.
            Assert.True(Utilidades.VerificaNivelAtivo("secao"));
        }

        [Fact]
        public void NivelSelecionadoPelaListaDoSeuTipo()
        {
            // With no selections, every node counts as selected.
            Utilidades.Selecionados = null;
            Assert.True(Utilidades.VerificaNivelSelecionado(new Nivel("unidade", 9, "U", 1)));

            Utilidades.Selecionados = new AcessoSelecionados
            {
                Unidade = new List<AcessoSelecionado> { new AcessoSelecionado { Id = 3 } },
                Secao = new List<AcessoSelecionado> { new AcessoSelecionado { Id = 1, IdUnidade = 3 } }
            };
            Assert.True(Utilidades.VerificaNivelSelecionado(new Nivel("unidade", 3, "U", 1)));
            Assert.False(Utilidades.VerificaNivelSelecionado(new Nivel("unidade", 4, "U", 1)));
            // No list is set for cidade, so a cidade node is accepted.
            Assert.True(Utilidades.VerificaNivelSelecionado(new Nivel("cidade", 7, "C", 1)));

            // Uma seção é a do par (id, unidade); a unidade de antes da remoção de um nível vale mais.
            Assert.True(Utilidades.VerificaNivelSelecionado(new Nivel("secao", 1, "S", 3)));
            Assert.False(Utilidades.VerificaNivelSelecionado(new Nivel("secao", 1, "S", 4)));
            // When IdPaiAnterior is set, it is used instead of the current parent 4.
            Assert.True(Utilidades.VerificaNivelSelecionado(new Nivel("secao", 1, "S", 4) { IdPaiAnterior = 3 }));
        }

        [Fact]
        public void BuscaNivelDistingueSecoesDeMesmoIdPelaUnidade()
        {
            var a = new Nivel("secao", 1, "Caixa", 3);
            var b = new Nivel("secao", 1, "Caixa", 4);
            Utilidades.ListaNos = new List<Nivel> { a, b, new Nivel("unidade", 1, "Centro", 2) };

            Assert.Same(b, Utilidades.BuscaNivel(1, "secao", 4));
            // Without a unidade, the first matching node in list order is returned.
            Assert.Same(a, Utilidades.BuscaNivel(1, "secao"));
            Assert.Equal("Centro", Utilidades.BuscaNivel(1, "unidade").Nome);
        }
    }
}
