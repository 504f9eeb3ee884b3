/*
 * Covers the level filter, the name search, and the settings screen where indicators are hidden,
 * reordered and given goals. Assertions read the screen written after a chosen command through
 * Depois, which uses the last echo of that command. Tests that reuse one phone across two runs
 * check what the app kept in its storage for the next start.
 */
using System.Linq;
using Xunit;

namespace ZendeVik.Tests
{
    public class FiltroConfiguracoesTests
    {
        /// <summary>O que o telefone escreveu depois da última vez que recebeu o comando, até o comando seguinte.</summary>
        static string Depois(string saida, string comando)
        {
            // The skip equals "> " plus the command plus the newline, so length + 3. For "wait
            // Países" (11 characters), 14 characters are skipped.
            var resto = saida.Substring(saida.LastIndexOf("> " + comando + "\n") + comando.Length + 3);
            // The next echoed command begins with a newline and "> ", which marks the end of this
            // command's output.
            var fim = resto.IndexOf("\n> ");
            return fim < 0 ? resto : resto.Substring(0, fim);
        }

        [Fact]
        public void FiltroEscolheEDesmarcaNiveisListaAsSenhasDaUnidadeEVaiAoNivel()
        {
            // Brasil is tapped again after Sudeste is chosen, which deselects it and returns to
            // Países. The path is then chosen again down to Campinas. "Row > icon" taps an icon on
            // that row: listagem.png opens the ticket list and ir.png opens the level's Home.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "tap filtro.png", "wait Países",
                "tap Grupo Horizonte", "wait Países",
                "tap Brasil", "wait Regiões", "tap Sudeste", "wait Estados",
                "tap Brasil", "wait Países",
                "tap Brasil", "wait Regiões", "tap Sudeste", "wait Estados", "tap São Paulo", "wait Regionais",
                "tap Regional Interior", "wait Cidades", "tap Campinas", "wait Unidades",
                "tap Agência Centro > listagem.png", "wait Senhas em Espera",
                "back", "wait Unidades",
                "tap Campinas > ir.png", "wait Home — Campinas"));

            Assert.DoesNotContain("FALHOU", saida);
            // A raiz não sai da seleção; desmarcar Brasil leva junto a região escolhida abaixo dele.
            Assert.Contains("- Empresa | Grupo Horizonte (negrito)", Depois(saida, "wait Países"));
            Assert.DoesNotContain("Brasil (negrito)", Depois(saida, "wait Países"));
            // The last "wait Unidades" follows the back from the ticket list, so the Campinas
            // choice must survive that trip.
            Assert.Contains("- Cidade | Campinas (negrito)", Depois(saida, "wait Unidades"));
            Assert.Contains("- A041 | Agência Centro | Caixa |", saida);
            Assert.Contains("- B017 | Agência Centro | Atendimento |", saida);
            // The breadcrumb must end with Regional Interior and Campinas, followed directly by
            // the first card.
            Assert.Contains("[botão Regional Interior]\n/\n[botão Campinas]\n[card] Atendimento Real", Depois(saida, "wait Home — Campinas"));
        }

        [Fact]
        public void PesquisaNomeAchaPorParteDoNomeListaAsSenhasEVaiAoNivel()
        {
            // The search is fed lowercase text without an accent ("cambui") and uppercase text
            // ("CAIXA"), and still finds Agência Cambuí and the Caixa sections. "xyz" must give an
            // empty list.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "tap filtro.png", "wait Seleção de Nível", "tap Filtrar", "wait Níveis Encontrados",
                "type pesquisar cambui", "wait Níveis Encontrados",
                "tap Agência Cambuí > listagem.png", "wait Senhas em Espera",
                "back", "wait Níveis Encontrados",
                "type pesquisar xyz", "wait (lista vazia)",
                "type pesquisar CAIXA", "wait Caixa (Agência Batel)",
                "tap Caixa (Agência Batel) > ir.png", "wait Home — Caixa"));

            Assert.DoesNotContain("FALHOU", saida);
            // This is the screen after the back from the listing, so the earlier search must still
            // hold exactly one row.
            Assert.Equal(new[] { "- Unidade | Agência Cambuí | [imagem listagem.png] | [imagem ir.png]" }, Depois(saida, "wait Níveis Encontrados").Split('\n').Where(l => l.StartsWith("- ")));
            Assert.Contains("- B009 | Agência Cambuí | Atendimento |", saida);
            // The test expects four Caixa sections, each shown with its unit in parentheses.
            Assert.Equal(4, Depois(saida, "wait Caixa (Agência Batel)").Split('\n').Count(l => l.StartsWith("- Seção | Caixa (")));
            Assert.Contains("[botão Agência Batel]\n/\n[botão Caixa]", Depois(saida, "wait Home — Caixa"));
        }

        [Fact]
        public void SemSenhasEmEsperaAPesquisaEOFiltroAvisam()
        {
            // Opening the filter from a unit's Home starts at its Seções level, so the second
            // empty listing is for a section.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "tap filtro.png", "wait Seleção de Nível", "tap Filtrar", "wait Níveis Encontrados",
                "type pesquisar gonzaga", "wait Níveis Encontrados",
                "tap Agência Gonzaga > listagem.png", "wait nesta unidade.", "answer Fechar",
                "tap Agência Gonzaga > ir.png", "wait Home — Agência Gonzaga",
                "tap filtro.png", "wait Seções", "tap Caixa > listagem.png", "wait nesta seção.", "answer Fechar"));

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("[alerta] Não há senhas em espera nesta unidade. (Fechar)", saida);
            Assert.Contains("[alerta] Não há senhas em espera nesta seção. (Fechar)", saida);
            Assert.DoesNotContain("ListagemSenhas", saida);
        }

        [Fact]
        public void ConfiguracoesDesligamEMovemIndicadoresMostramAAjudaESaem()
        {
            // One phone is kept so that the second run uses the same storage.
            var celular = new Celular();
            // Atendimento Real is switched off, Senhas na Fila is moved up and Atendimentos is
            // moved down. The help screen is opened and left, and the user logs out with Sim.
            var saida = celular.Rodar(Celular.DepoisDoLogin(
                "tap perfil.png", "wait Sair",
                "toggle Atendimento Real", "wait Atendimento Real | [desligado]",
                "tap Senhas na Fila > subir", "tap Atendimentos > descer",
                "tap Ajuda", "wait Glossário", "back", "wait Sair",
                "back", "wait Senhas na Fila",
                "tap perfil.png", "wait Sair", "tap Sair", "wait Deseja sair", "answer Sim", "wait ENTRAR"));
            var depois = celular.Rodar("wait ENTRAR");

            Assert.DoesNotContain("FALHOU", saida + depois);
            Assert.Contains("[aviso] Status alterado com sucesso!", saida);
            // Each of the two moves must produce its own success notice, counted by exact line
            // match.
            Assert.Equal(2, saida.Split('\n').Count(l => l == "[aviso] Ordem alterada com sucesso!"));
            Assert.Contains("Senhas na Fila (negrito)\nQuantidade total de senhas na fila esperando atendimento.", saida);
            // "[card] " is 7 characters. Taking the text before the first " | " turns "[card]
            // Atendimentos | 358 | …" into "Atendimentos".
            var cards = Depois(saida, "wait Senhas na Fila").Split('\n').Where(l => l.StartsWith("[card] ")).Select(l => l.Split(" | ")[0].Substring(7)).ToList();
            // The leading order must reflect both moves made above.
            Assert.Equal(new[] { "Em Atendimento", "Atendimentos", "Senhas na Fila", "Tempo Espera Real" }, cards.Take(4));
            // With Atendimento Real hidden, the Home is expected to show 22 cards.
            Assert.Equal(22, cards.Count);
            Assert.DoesNotContain("Atendimento Real", cards);
            Assert.Contains("[pergunta] Sair: Deseja sair do aplicativo? (Sim / Não)", saida);
            // After Sim, the last output line must be the switch to the Login screen.
            Assert.EndsWith("[nova tela] Login", Depois(saida, "answer Sim").Trim());
            // Num novo início o app não entra sozinho.
            Assert.StartsWith("=== Login ===", Depois(depois, "wait ENTRAR").Trim());
            Assert.DoesNotContain("=== Home", depois);
        }

        [Fact]
        public void NasPontasAsSetasNaoMovemESairComNaoFicaNasConfiguracoes()
        {
            // The first indicator is pushed up and the last one down, so neither move can happen.
            // No order notice may appear, and answering Não to logout must open no new screen.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "tap perfil.png", "wait Sair",
                "tap Atendimento Real > subir", "tap Tempo Médio Espera Efetivo > descer",
                "tap Sair", "wait Deseja sair", "answer Não", "wait Sair"));

            Assert.DoesNotContain("FALHOU", saida);
            Assert.DoesNotContain("Ordem alterada", saida);
            // The text after the "Indicadores" heading is the indicator list, so its first and
            // last lines are the unmoved ends.
            var linhas = Depois(saida, "wait Sair").Split("Indicadores (negrito)\n")[1].Trim().Split('\n');
            Assert.StartsWith("- Atendimento Real |", linhas.First());
            Assert.StartsWith("- Tempo Médio Espera Efetivo |", linhas.Last());
            Assert.DoesNotContain("[nova tela]", Depois(saida, "answer Não"));
        }

        [Fact]
        public void MetasPorTipoEDoNivelDaoACorDoCardEFicamParaOProximoInicio()
        {
            var celular = new Celular();
            // The type goals are saved as Empresa "10x" and Unidade 5. The Home card then reads 14
            // | 10. Holding the card asks before opening Meta Específica: Não stays put, and Sim
            // opens the page where 20 is saved. A section goal of 50 is then set for Agência
            // Centro's Caixa, and Agência Cambuí's Caixa is visited to check it.
            var saida = celular.Rodar(Celular.DepoisDoLogin(
                "tap perfil.png", "wait Sair", "tap Senhas na Fila", "wait Metas",
                "type Empresa 10x", "type Unidade 5", "tap Salvar", "wait Sair",
                "back", "wait Senhas na Fila | 14 | 10",
                "hold Senhas na Fila", "wait Deseja alterar", "answer Não",
                "hold Senhas na Fila", "wait Deseja alterar", "answer Sim", "wait Meta Específica",
                "type Senhas na Fila 20", "tap Salvar", "wait Senhas na Fila | 14 | 20",
                // A meta de uma seção vale só na sua unidade: a Caixa do Cambuí tem o mesmo id.
                "tap Grupo Horizonte", "wait Agência Centro", "tap Agência Centro", "wait Atendimentos | 117 |",
                "tap Atendimentos", "wait Caixa (Agência Centro)", "tap Caixa", "wait Atendimentos | 81 |",
                "hold Atendimentos", "wait Deseja alterar", "answer Sim", "wait Meta Específica",
                "type Atendimentos 50", "tap Salvar", "wait Atendimentos | 81 | 50",
                "tap home.png", "wait Atendimentos | 358 |", "tap Grupo Horizonte", "wait Agência Cambuí",
                "tap Agência Cambuí", "wait Atendimentos | 83 |", "tap Atendimentos", "wait Caixa (Agência Cambuí)",
                "tap Caixa", "wait Atendimentos | 53 |", "tap home.png", "wait Atendimentos | 358 |"));
            // The second start reopens the type-goal page to see what was stored.
            var depois = celular.Rodar("wait Senhas na Fila", "tap perfil.png", "wait Sair", "tap Senhas na Fila", "wait Metas");

            Assert.DoesNotContain("FALHOU", saida + depois);
            Assert.Contains("[aviso] Metas alteradas com sucesso!", saida);
            // For Senhas na Fila, 14 above a goal of 10 is vermelho, while below the goal of 20
            // the same 14 is azul.
            Assert.Contains("[card] Senhas na Fila | 14 | 10 (vermelho)", saida);
            Assert.Contains("[pergunta] Metas: Deseja alterar as metas de Senhas na Fila do Empresa Grupo Horizonte? (Sim / Não)", saida);
            Assert.DoesNotContain("[nova tela]", Depois(saida, "answer Não"));
            // The specific goal field for the root starts at 0.
            Assert.Contains("# Grupo Horizonte\n- Senhas na Fila | [campo] 0", saida);
            Assert.Contains("[aviso] Meta alterada com sucesso!", saida);
            Assert.Contains("[card] Senhas na Fila | 14 | 20 (azul)", Depois(saida, "wait Senhas na Fila | 14 | 20"));
            Assert.Contains("[card] Senhas na Fila | 14 | 20 (azul)", depois);
            Assert.Contains("[card] Atendimentos | 81 | 50 (azul)", saida);
            // Cambuí's Caixa keeps no goal, so the goal set on Centro's Caixa did not carry over
            // to it.
            Assert.Contains("[card] Atendimentos | 53 | Meta não definida (cinza)", Depois(saida, "wait Atendimentos | 53 |"));
            // The typed "10x" is expected to come back as 10.
            Assert.Contains("- Empresa | [campo] 10\n", depois);
            Assert.Contains("- Unidade | [campo] 5\n", depois);
        }
    }
}
