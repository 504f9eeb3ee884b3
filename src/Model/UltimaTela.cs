namespace ZendeVik.Model
{
    /// <summary>
    /// The screen to reopen. The shorter constructors leave IdPai at 0 and Secao at null, so
    /// readers must handle both.
    /// </summary>
    public class UltimaTela
    {
        /// <summary>
        /// Id do que esta sendo chamado, pode ser id de um Pais, Cliente, estado, etc que esteja no nivel empresa
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Nivel de quem foi chamado, empresa, estado, pais, etc
        /// </summary>
        public string Nivel { get; set; }
        /// <summary>
        /// Id do Objeto que contenha o id de quantidades de itens que este em Id, por exemplo o id de um estado ambos id e idpai tem o mesmo valor
        /// o id de uma cidade seria o message type e id do Estado seria o idpai, para fazer uma chamada query em ambos parametro id e idpai
        /// </summary>
        public int IdPai { get; set; }
        /// <summary>
        /// Todos os dados do nivel dentro de empresa
        /// </summary>
        public Nivel Secao { get; set; }

        public UltimaTela()
        {

        }

        public UltimaTela(int Id, string Nivel)
        {
            // The parameters share the property names, so this. is required or the assignment
            // targets the parameter itself.
            this.Id = Id;
            this.Nivel = Nivel;
        }

        public UltimaTela(int Id, string Nivel, int IdPai)
        {
            this.Id = Id;
            this.Nivel = Nivel;
            this.IdPai = IdPai;
        }
    }
}
