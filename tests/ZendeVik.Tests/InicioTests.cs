/*
 * Checks what happens at start-up and on the root Home: automatic entry on a second start, a
 * server that cannot be reached, goal colours, the refresh time, the breadcrumb, profile switching
 * and the one-time introduction. Several tests run the same phone twice, so the second run starts
 * from what the first one stored.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeVik.Tests
{
    public class InicioTests
    {
        // O que o telefone mostrou depois do comando dado (a partir do seu eco).
        static string Apos(string saida, string comando) => saida.Substring(saida.LastIndexOf("> " + comando + "\n"));

        [Fact]
        public void SegundoInicioEntraSozinhoENoUltimoNivelVisto()
        {
            // The first run ends on Brasil's Home. The second start must reopen that level without
            // a login.
            var celular = new Celular();
            celular.Rodar(Celular.DepoisDoLogin("tap Senhas na Fila", "wait Portugal", "tap Brasil", "wait [botão Brasil]"));

            var saida = celular.Rodar("wait [botão Brasil]", "back", "wait Senhas na Fila");

            Assert.DoesNotContain("FALHOU", saida);
            Assert.DoesNotContain("=== Login", saida);
            // The Home header must show the back button, the Trocar Perfil action and the user's
            // name in this order.
            Assert.Contains("=== Home — Brasil ===\n[voltar]\n[ações] Trocar Perfil\nHelena Duarte\n", saida);
            Assert.Contains("[botão Grupo Horizonte]\n/\n[botão Brasil]\n[card] Atendimento Real", saida);
            // A pilha foi refeita: voltar leva à raiz.
            Assert.Contains("=== Home — Grupo Horizonte ===", Apos(saida, "wait Senhas na Fila"));
        }

        [Fact]
        public void SegundoInicioSemServidorVoltaAoLoginComAviso()
        {
            var celular = new Celular();
            // This run logs in and saves the session, so the next start tries to enter
            // automatically.
            celular.Rodar(Celular.Login);

            // No one listens on this port, so the automatic entry cannot fetch data.
            celular.Porta = Celular.PortaLivre();
            // The run ends once the Login screen shows the user field filled with "gestor".
            var saida = celular.Rodar("wait [campo Usuário] gestor");

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("[alerta] Erro: Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente. (Fechar)", saida);
            Assert.DoesNotContain("=== Home", saida);
        }

        [Fact]
        public void HomeMostraOsCardsComACorDaMetaAtualizaEVoltaPeloBreadcrumb()
        {
            // Taking the time before and after the run brackets the moment of the pull.
            var antes = DateTime.Now;
            // Goals of 10 and 300 are set by holding cards and then the Home is pulled. The run
            // then goes to Brasil and Sudeste and returns to Brasil through its breadcrumb button.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "hold Senhas na Fila", "answer Sim", "wait Salvar", "type Senhas na Fila 10", "tap Salvar", "wait Senhas na Fila | 14 | 10",
                "hold Atendimentos", "answer Sim", "wait Salvar", "type Atendimentos 300", "tap Salvar", "wait Atendimentos | 358 | 300",
                "pull", "wait Senhas na Fila",
                "tap Senhas na Fila", "wait Portugal", "tap Brasil", "wait [botão Brasil]",
                "tap Senhas na Fila", "wait Sul", "tap Sudeste", "wait [botão Sudeste]",
                "tap Brasil", "wait [botão Brasil]"));
            var depois = DateTime.Now;

            Assert.DoesNotContain("FALHOU", saida);
            var home = Apos(saida, "wait Atendimentos | 358 | 300");
            Assert.Contains("[card] Atendimentos | 358 | 300 (azul)", home);
            Assert.Contains("[card] Senhas na Fila | 14 | 10 (vermelho)", home);
            Assert.Contains("[card] Guichês Logados | 17 | Meta não definida (cinza)", home);
            // Puxar pede os números de novo e a hora do cabeçalho é a da resposta.
            var atualizado = DateTime.ParseExact(Regex.Match(Apos(saida, "wait Senhas na Fila"), @"\d\d/\d\d/\d{4} \d\d:\d\d").Value, "dd/MM/yyyy HH:mm", null);
            // The header shows only minutes, so a reply at 10:00:50 prints 10:00, which is earlier
            // than a start at 10:00:30. That is why the lower bound is one minute early.
            Assert.InRange(atualizado, antes.AddMinutes(-1), depois);
            // The last "tap Brasil" is the breadcrumb tap made from Sudeste.
            var brasil = Apos(saida, "tap Brasil");
            Assert.Contains("=== Home — Brasil ===", brasil);
            Assert.Contains("[botão Grupo Horizonte]\n/\n[botão Brasil]\n[card]", brasil);
        }

        [Fact]
        public void TrocarPerfilMostraOAtivoEReconstroiNiveisECardsDoOutro()
        {
            // Trocar Perfil is opened from Agência Centro's Home. Tapping the active profile keeps
            // the list on screen, and the other profile is then chosen.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "tap Grupo Horizonte", "wait Agência Centro", "tap Agência Centro", "wait [botão Agência Centro]",
                "tap Trocar Perfil", "wait Visão completa", "tap Visão completa", "wait Visão completa",
                "tap Operação sem regionais", "wait Senhas na Fila"));

            Assert.DoesNotContain("FALHOU", saida);
            var lista = Apos(saida, "wait Visão completa");
            Assert.Contains("=== TrocarPerfil — Trocar Perfil ===", lista);
            // Only the current profile is listed as Ativo.
            Assert.Contains("- Visão completa | Ativo (verde, negrito)\n- Operação sem regionais | Inativo (vermelho, negrito)", lista);
            var home = Apos(saida, "wait Senhas na Fila");
            Assert.Contains("=== Home — Agência Centro ===", home);
            // Under the other profile, the breadcrumb for the same unit starts at São Paulo, and
            // its card set differs.
            Assert.Contains("[botão São Paulo]\n/\n[botão Campinas]\n/\n[botão Agência Centro]", home);
            Assert.Contains("[card] Senhas Canceladas |", home);
            Assert.DoesNotContain("Senhas Congeladas", home);
            Assert.DoesNotContain("Tempo Médio Perm", home);
        }

        [Fact]
        public void ApresentacaoSoNoPrimeiroUso()
        {
            // The same phone runs twice, so the introduction is expected only in the first
            // transcript.
            var celular = new Celular();
            var primeiro = celular.Rodar(Celular.Login);
            var segundo = celular.Rodar("wait Senhas na Fila", "tap Senhas na Fila", "wait Portugal", "back", "wait Senhas na Fila");

            Assert.DoesNotContain("FALHOU", primeiro + segundo);
            Assert.Contains("=== Apresentacao (1/7) ===\n[botão Pular]\nBem-Vindo!", primeiro);
            Assert.Contains("=== Home — Grupo Horizonte ===", Apos(primeiro, "tap Pular"));
            Assert.DoesNotContain("Apresentacao", segundo);
        }
    }
}
