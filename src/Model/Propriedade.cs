/*
 * Holds a single Chave/Valor string pair; the empty constructor leaves both null.
 */
namespace ZendeVik.Model
{
    public class Propriedade
    {
        public string Chave { get; set; }
        public string Valor { get; set; }

        public Propriedade()
        {

        }

        public Propriedade(string chave, string valor)
        {
            this.Chave = chave;
            this.Valor = valor;
        }
    }
}
