/*
 * A plain record of a named phone number. Editavel starts true with either constructor; the empty
 * constructor leaves Id zero and the strings null.
 */
namespace ZendeVik.Model
{
    public class Telefone
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Numero { get; set; }
        public bool Editavel { get; set; } = true;

        public Telefone()
        {

        }

        public Telefone(int id, string nome, string numero)
        {
            this.Id = id;
            this.Nome = nome;
            this.Numero = numero;
        }
    }
}
