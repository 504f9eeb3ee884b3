/*
 * Checks the login screen: empty fields, a wrong password, users whose permissions land on the
 * root or on a single section, and a user with no permissions who is turned back both on typed and
 * on automatic entry.
 */
using Xunit;

namespace ZendeVik.Tests
{
    public class LoginTests
    {
        [Fact]
        public void CamposVaziosSaoRecusadosSemServidor()
        {
            // Without the test server, the empty-field alert is still expected.
            var saida = new Celular(comServidor: false).Rodar("tap ENTRAR", "wait obrigatórios");

            Assert.Contains("[alerta] Erro: Usuário e senha são obrigatórios.", saida);
        }

        [Fact]
        public void SenhaErradaEhRecusada()
        {
            var saida = new Celular().Rodar("type Usuário gestor", "type Senha errada", "tap ENTRAR", "wait inválidos");

            Assert.Contains("[alerta] Erro: Usuário e/ou senha inválidos.", saida);
        }

        [Fact]
        public void LoginChegaNaHomeDaRaizComOsNumerosDoServidor()
        {
            var saida = new Celular().Rodar(Celular.Login);

            Assert.Contains("=== Home — Grupo Horizonte ===", saida);
            Assert.Contains("[card] Atendimentos | 358 |", saida);
        }

        [Fact]
        public void UsuarioDeUmaSoSecaoChegaNaHomeDaSecao()
        {
            // A user limited to one section goes through the same introduction and lands straight
            // on that section's Home.
            var saida = new Celular().Rodar("type Usuário balcao", "type Senha zendevik", "tap ENTRAR", "wait Pular", "tap Pular", "wait Atendimentos |");

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("=== Home — Balcão ===", saida);
            Assert.Contains("[card] Atendimentos | 44 |", saida);
        }

        [Fact]
        public void UsuarioSemPermissoesEhAvisadoEFicaNoLoginTambemNaEntradaAutomatica()
        {
            var celular = new Celular();
            // The second run repeats the alert without any typing, because of the automatic entry.
            var primeiro = celular.Rodar("type Usuário visitante", "type Senha zendevik", "tap ENTRAR", "wait permissões", "answer Fechar", "wait [botão ENTRAR]");
            var segundo = celular.Rodar("wait permissões", "answer Fechar", "wait [botão ENTRAR]");

            Assert.DoesNotContain("FALHOU", primeiro + segundo);
            Assert.Contains("[alerta] Erro: Você não tem permissões cadastradas para acessar o aplicativo. (Fechar)", primeiro);
            // A página Aguarde da entrada automática se fecha.
            Assert.Contains("=== Login ===", segundo.Substring(segundo.LastIndexOf("> wait")));
        }
    }
}
