/*
 * Sends push messages to a logged-in phone and follows the badge, the unread bold, the detail page
 * and the list opened by a push marked as opened.
 */
using Xunit;

namespace ZendeVik.Tests
{
    public class NotificacoesTests
    {
        [Fact]
        public void PushRecebidoEhGuardadoContadoLidoEAbertoLevaALista()
        {
            // The second push carries "opened": true. After leaving the profile screen, the
            // notifications list is expected to appear.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "push {\"id\":\"n1\",\"texto\":\"Fila alta na Agência Centro\",\"idUnidade\":61}",
                "wait [badge 1]",
                "tap notificacao.png",
                "wait Fila alta na Agência Centro (negrito)",
                "tap Fila alta na Agência Centro",
                "wait Texto",
                "back",
                "wait Notificação",
                "back",
                "push {\"id\":\"n2\",\"texto\":\"Guichê parado\",\"idUnidade\":62,\"opened\":true}",
                "tap perfil.png",
                "wait Sair",
                "back",
                "wait Guichê parado"));

            Assert.DoesNotContain("FALHOU", saida);
            // Lida, a notificação deixa o negrito.
            Assert.Contains("| Fila alta na Agência Centro\n", saida.Substring(saida.LastIndexOf("=== Notificacoes")));
            // The first line written after the final wait must be the Notificações header.
            Assert.EndsWith("=== Notificacoes — Notificações ===", saida.Split("> wait Guichê parado")[1].Trim().Split('\n')[0]);
        }
    }
}
