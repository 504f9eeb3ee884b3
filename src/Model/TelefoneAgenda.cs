/*
 * Holds one agenda contact (name, phone and user), set together by the full constructor or later
 * through the properties.
 */
namespace ZendeVik.Model
{
    public class TelefoneAgenda
    {
        public string Nome { get; set; }
        public string Telefone { get; set; }
        public string Usuario { get; set; }

        public TelefoneAgenda(string nome, string telefone, string usuario)
        {
            this.Nome = nome;
            this.Telefone = telefone;
            this.Usuario = usuario;
        }

        /// <summary>
        /// Leaves all three properties null until they are set.
        /// </summary>
        public TelefoneAgenda()
        {

        }
    }
}
