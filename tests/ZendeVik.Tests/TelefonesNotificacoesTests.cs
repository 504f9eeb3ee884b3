/*
 * Covers the phone list and notification removal across app runs. A contact is saved, and the
 * stored property file is then edited between runs to add records. The phone is restarted, records
 * are edited, called and deleted, and the remaining lines are checked. Other tests cover importing
 * from contacts behind a permission prompt and deleting notifications one at a time and all at
 * once.
 */
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace ZendeVik.Tests
{
    public class TelefonesNotificacoesTests
    {
        /// <summary>O que a tela mostrou no último `wait` da saída.</summary>
        static string UltimaTela(string saida) => saida.Substring(saida.LastIndexOf("> wait"));

        [Fact]
        public void TelefoneNovoGuardadoEditadoLigadoEExcluido()
        {
            var celular = new Celular();
            // The first save with empty fields must raise an alert before Joana is saved.
            var primeiro = celular.Rodar(Celular.DepoisDoLogin(
                "tap telefone.png", "wait Helena Duarte", "tap Novo", "wait Número do Telefone",
                "tap Salvar", "answer Fechar",
                "type Contato Joana", "type Número do Telefone 11912345678", "tap Salvar", "wait - Joana |"));
            // Registros 12 e 22 cujos textos terminam como o do 2 antes e depois da edição.
            var arquivo = Path.Combine(celular.Armazenamento, "propriedades.json");
            // The file is edited between runs; in the stored value, entries are separated by
            // commas and their fields by semicolons.
            var propriedades = JsonNode.Parse(File.ReadAllText(arquivo));
            propriedades["Telefones_empresa_1"]["valor"] += ",12;Joana;(11)912345678,22;Joana Silva;(11)912345678";
            File.WriteAllText(arquivo, propriedades.ToJsonString());
            // Um segundo início do app acha os telefones guardados; editar e excluir o 2 não toca nos outros.
            var segundo = celular.Rodar("wait Senhas na Fila", "tap telefone.png", "wait - Joana |",
                "tap Joana > telefone_preto.png", "tap Joana", "wait Edição", "type Contato Joana Silva", "tap Salvar",
                "wait - Joana Silva |", "tap Joana Silva", "wait Edição", "tap Excluir", "answer Sim", "wait === Telefones");

            // Neither run may print a failure.
            Assert.DoesNotContain("FALHOU", primeiro + segundo);
            Assert.Contains("[alerta] Erro: Nome e Telefone são obrigatórios. (Fechar)", primeiro);
            Assert.Contains("- Joana | (11)912345678 | [imagem telefone_preto.png]", primeiro);
            // Calling dials the plain digits, without the formatting shown in the list.
            Assert.Contains("Ligando para 11912345678", segundo);
            Assert.Contains("[aviso] Telefone alterado com sucesso.", segundo);
            // After the edit, record 2 reads Joana Silva and still sits just above record 12's
            // Joana.
            Assert.Contains("- Joana Silva | (11)912345678 | [imagem telefone_preto.png]\n- Joana | (11)912345678", segundo);
            Assert.Contains("[pergunta] Excluir: Você tem certeja que deseja excluir o telefone? (Sim / Não)", segundo);
            Assert.Contains("- Helena Duarte | (11) 3000-1000", UltimaTela(segundo));
            // With record 2 deleted, the two added records must be the last lines, in order,
            // followed by the app closing.
            Assert.EndsWith("- Joana | (11)912345678 | [imagem telefone_preto.png]\n- Joana Silva | (11)912345678 | [imagem telefone_preto.png]\n> quit\n[app fechado]\n", UltimaTela(segundo));
        }

        [Fact]
        public void ImportarNegadoAvisaEPermitidoAdicionaOContatoEscolhido()
        {
            // The first Importar is denied. The second first closes an alert and then grants
            // permission, and Carla Mendes is picked from the contact list.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "tap telefone.png", "wait Helena Duarte", "tap Importar", "answer Negar", "answer Fechar",
                "tap Importar", "answer Fechar", "answer Permitir", "wait Carla Mendes",
                "tap Carla Mendes", "wait Carla Mendes | (31)3456-7890 | [imagem"));

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("[permissão] Permitir que ZendeVik acesse seus contatos? (Permitir / Negar)", saida);
            Assert.Contains("[alerta] Permissão Negada: Não foi permitido que o ZendeVik 2 acesse seus contatos. (Fechar)", saida);
            Assert.Contains("- Eduarda Lima | (51)99234-5678", saida);
            Assert.Contains("[aviso] Telefone adicionado com sucesso.", saida);
        }

        [Fact]
        public void NotificacaoExcluidaUmaETodasENavegarAbreAHomeDaUnidade()
        {
            // Two pushes are received, then Guichê parado is deleted from its detail page. Navegar
            // on the other notification opens Agência Centro's Home. After the root is reached, a
            // third push is removed through the list's Excluir, which deletes all of them.
            var saida = new Celular().Rodar(Celular.DepoisDoLogin(
                "push {\"id\":\"n1\",\"texto\":\"Fila alta na Agência Centro\",\"idUnidade\":61}",
                "push {\"id\":\"n2\",\"texto\":\"Guichê parado\",\"idUnidade\":62}",
                "tap notificacao.png", "wait Guichê parado", "tap Guichê parado", "wait Texto",
                "tap Excluir", "answer Sim", "wait === Notificacoes",
                "tap Fila alta na Agência Centro", "wait Texto", "tap Navegar", "wait Home — Agência Centro",
                "tap Grupo Horizonte", "wait Home — Grupo Horizonte", "wait Senhas na Fila |",
                "push {\"id\":\"n3\",\"texto\":\"Espera longa\",\"idUnidade\":61}",
                "wait [badge 1]", "tap notificacao.png", "wait Espera longa", "tap Excluir", "answer Sim", "wait (lista vazia)"));

            Assert.DoesNotContain("FALHOU", saida);
            Assert.Contains("[pergunta] Excluir: Você tem certeja que deseja excluir esta notificação? (Sim / Não)", saida);
            Assert.Contains("[aviso] Notificação excluída com sucesso!", saida);
            // The list written after the single deletion, up to the next tap, must lack the
            // deleted text.
            Assert.DoesNotContain("Guichê parado", saida.Split("> wait === Notificacoes")[1].Split("> tap")[0]);
            // Navegar rebuilds the levels above the unit, so Campinas appears in the breadcrumb.
            Assert.Contains("[botão Campinas]", saida.Split("> wait Home — Agência Centro")[1]);
            // A raiz refeita pelo Navegar mostra os seus números, não os da unidade.
            Assert.Contains("[card] Atendimentos | 358 |", saida.Split("> wait Senhas na Fila |")[1]);
            Assert.Contains("[pergunta] Excluir: Você tem certeja que deseja excluir as notificações? (Sim / Não)", saida);
            // Excluídas todas, o número no ícone do app (1, a não lida) zera.
            var todas = saida.Substring(saida.LastIndexOf("> answer Sim"));
            Assert.Contains("[aviso] Notificações excluídas com sucesso!", todas);
            Assert.Contains("[ícone] 0", todas);
        }
    }
}
