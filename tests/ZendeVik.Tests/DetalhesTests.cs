/*
 * Drives a fresh phone from the root Home down into the Detalhes, attendant, unit summary and
 * waiting-ticket screens, then checks the printed transcript. Each test runs one command list in a
 * single app session and searches the returned text. Refresh is proven by capturing a value from
 * the screen written before the pull and from the one written after it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeVik.Tests
{
    /// <summary>Descer por um card (Detalhes), os números de um atendente, o resumo das unidades e as senhas em espera.</summary>
    public class DetalhesTests
    {
        /// <summary>
        /// Each call gets a new phone with empty storage, so the login prefix always goes through
        /// the introduction screens first.
        /// </summary>
        static string Rodar(params string[] comandos) => new Celular().Rodar(Celular.DepoisDoLogin(comandos));

        /// <summary>O que o grupo 1 do padrão pegou em cada tela escrita, na ordem.</summary>
        static string[] Valores(string saida, string padrao) => Regex.Matches(saida, padrao).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>Os tempos crescem com o relógio do servidor: um valor novo depois do pull mostra que ele perguntou de novo.</summary>
        static void Atualizou(string saida, string padrao)
        {
            // Every rewrite of a screen prints the pattern again, so match 0 comes from before the
            // pull and match 1 from after it.
            var valores = Valores(saida, padrao);
            // With fewer than two matches, the next line would fail on the index rather than with
            // this message.
            Assert.True(valores.Length >= 2, "a tela não foi escrita antes e depois do pull");
            Assert.NotEqual(valores[0], valores[1]);
        }

        [Fact]
        public void CardAbreDetalhesDosFilhosQueAtualizaEAbreAHomeDoFilho()
        {
            // Waiting for Portugal on both sides of the pull ensures both writes of the list
            // happened. Tapping Brasil then opens its Home, whose queue card should read 12.
            var saida = Rodar("tap Tempo Espera Real", "wait Portugal", "pull", "wait Portugal", "tap Brasil", "wait Senhas na Fila | 12");

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("=== Detalhes — Países ===", saida);
            // Both rows must follow the heading lines directly, with Brasil before Portugal and
            // each showing an hh:mm:ss time.
            Assert.Matches(@"\nPaís\nTempo Espera Real\n- Brasil \| \d\d:\d\d:\d\d\n- Portugal \| \d\d:\d\d:\d\d\n", saida);
            Atualizou(saida, @"- Brasil \| (\S+)");
            Assert.Contains("=== Home — Brasil ===", saida);
        }

        [Fact]
        public void CardZeradoEIndicadorDeCongelamentoNaUnidadeSaoRecusados()
        {
            // Inside Agência Cambuí the Senhas Canceladas card is zero, and each refused tap
            // raises an alert that Fechar dismisses.
            var saida = Rodar("tap Grupo Horizonte", "wait Agência Cambuí", "tap Agência Cambuí", "wait Senhas Canceladas | 0 |",
                "tap Senhas Canceladas", "answer Fechar", "tap Senhas Congeladas", "answer Fechar");

            Assert.DoesNotContain("FALHOU", saida);
            // Putting the echoed tap in the expected text proves the alert is the very next output
            // after that command.
            Assert.Contains("> tap Senhas Canceladas\n[alerta] Não é possível extratificar um indicador zerado. (Fechar)", saida);
            Assert.Contains("> tap Senhas Congeladas\n[alerta] Neste nível não é possível detalhar por este indicador. (Fechar)", saida);
            Assert.DoesNotContain("=== Detalhes", saida);
        }

        [Fact]
        public void AtendenteDaSecaoMostraSeusNumerosAtualizaLigaFiltraEVoltaParaAHome()
        {
            // The path is root, then Agência Centro (117), its Caixa section (81), the attendants
            // list and Ana Lima's page. From her page the phone and filter icons are opened and
            // backed out of before the home icon restores the root figure of 358.
            var saida = Rodar("tap Grupo Horizonte", "wait Agência Centro", "tap Agência Centro", "wait Atendimentos | 117 |",
                "tap Atendimentos", "wait Caixa (Agência Centro)", "tap Caixa", "wait Atendimentos | 81 |",
                "tap Atendimentos", "wait Ana Lima", "tap Ana Lima", "wait Nível Avaliação", "pull", "wait Nível Avaliação",
                "tap telefone.png", "wait 99101-0101", "back", "wait Nível Avaliação",
                "tap filtro.png", "wait Seleção de Nível", "back", "wait Nível Avaliação",
                "tap home.png", "wait Atendimentos | 358 |");

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("=== Detalhes — Atendentes ===", saida);
            Assert.Contains("=== Atendentes — Atendente ===", saida);
            Assert.Contains("- Nome (negrito) | Ana Lima\n- Atendimentos (negrito) | 38\n", saida);
            Assert.Contains("- Nível Avaliação (negrito) | 85%", saida);
            Atualizou(saida, @"- Tempo Primeiro Login \(negrito\) \| (\S+)");
            Assert.Contains("- Ana Lima | (19) 99101-0101 | [imagem telefone_preto.png]", saida);
            Assert.Contains("- Seção | Caixa (negrito)", saida);
            // Searching only after the last home tap shows that this tap wrote the root Home
            // again.
            Assert.Contains("=== Home — Grupo Horizonte ===", saida.Substring(saida.LastIndexOf("> tap home.png")));
        }

        [Fact]
        public void ResumoDasUnidadesOrdenaPelaEsperaRealPintaAcimaDaMetaAtualizaEAbreAUnidade()
        {
            // A Unidade goal of 2 for Senhas na Fila is saved first. Tapping Grupo Horizonte then
            // opens the unit summary, which is pulled and then left through Agência Gonzaga.
            var saida = Rodar("tap perfil.png", "wait Indicadores", "tap Senhas na Fila", "wait Unidade", "type Unidade 2", "tap Salvar",
                "wait Indicadores", "back", "wait Senhas na Fila | 14 |", "tap Grupo Horizonte", "wait Agência Gonzaga", "pull", "wait Agência Gonzaga",
                "tap Agência Gonzaga", "wait Atendimentos | 40 |");

            Assert.DoesNotContain("FALHOU", saida);
            var resumo = saida.Substring(saida.IndexOf("=== ResumoUnidades — Resumo das Unidades ==="));
            // Cutting at the pull keeps the rewritten list from adding a second set of names to
            // the order check.
            Assert.Equal(new[] { "Agência Cambuí", "Agência Centro", "Agência Batel", "Loja Toural", "Agência Gonzaga" },
                Valores(resumo.Substring(0, resumo.IndexOf("> pull")), @"\n- ([^|]+) \|").Select(n => n.Trim()));
            // Against the goal of 2, Agência Centro's 6 is above it and shows vermelho, while Loja
            // Toural's 2 only equals it and carries no colour.
            Assert.Matches(@"- Agência Centro \| 5/7 \| [^|\n]+ \| [^|\n]+ \| 6 \(vermelho\)\n", resumo);
            Assert.Matches(@"- Loja Toural \| 2/3 \| [^|\n]+ \| [^|\n]+ \| 2\n", resumo);
            Atualizou(resumo, @"- Agência Cambuí \| 4/7 \| [^|\n]+ \| (\d\d:\d\d:\d\d)");
            Assert.Contains("=== Home — Agência Gonzaga ===", saida);
        }

        [Fact]
        public void UltimoNivelDaUnidadeListaAsSenhasEmEsperaEAtualiza()
        {
            // On its own Home, tapping the unit button again opens its waiting-ticket list.
            var saida = Rodar("tap Grupo Horizonte", "wait Agência Centro", "tap Agência Centro", "wait Atendimentos | 117 |",
                "tap Agência Centro", "wait A044", "pull", "wait A044");

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("=== ListagemSenhas — Senhas em Espera ===", saida);
            // A que espera há mais tempo vem primeiro.
            Assert.Equal(new[] { "B017", "A041", "A042", "B018", "A043", "A044" },
                Valores(saida.Substring(saida.LastIndexOf("> wait A044")), @"\n- (\w+) \| Agência Centro \| (?:Caixa|Atendimento) \|"));
            Atualizou(saida, @"- B017 \| Agência Centro \| Atendimento \| (\S+)");
        }

        [Fact]
        public void UnidadeSemSenhasEmEsperaAvisa()
        {
            // Agência Gonzaga has no waiting tickets, so the same tap only raises an alert.
            var saida = Rodar("tap Grupo Horizonte", "wait Agência Gonzaga", "tap Agência Gonzaga", "wait Atendimentos | 40 |",
                "tap Agência Gonzaga", "answer Fechar");

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("[alerta] Não há senhas em espera nesta unidade. (Fechar)", saida);
            Assert.DoesNotContain("=== ListagemSenhas", saida);
        }
    }
}
