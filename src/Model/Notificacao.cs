/*
 * Stores a notification as an SQLite row through sqlite-net attributes, and exposes a font style
 * that shows unread entries in bold.
 */
using ZendeVik.Util;
using SQLite;

namespace ZendeVik.Model
{
    public class Notificacao
    {
        /// <summary>
        /// IdAuto is the auto-incremented table key, kept apart from the string Id passed to the
        /// constructor.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("IdAuto")]
        public int IdAuto { get; set; }
        public string Id { get; set; }
        public string Usuario { get; set; }
        public int IdUnidade { get; set; }
        public string Data { get; set; }
        public string Texto { get; set; }
        public bool Lida { get; set; }
       
        public Xamarin.Forms.FontAttributes FontAttribute
        {
            get
            {
                // Lida false gives Bold; Lida true gives None.
                return this.Lida ? Xamarin.Forms.FontAttributes.None : Xamarin.Forms.FontAttributes.Bold;
            }
        }
        /// <summary>
        /// sqlite-net creates row objects through a parameterless constructor.
        /// </summary>
        public Notificacao ()
        {

        }

        public Notificacao (string id, string usuario, int idUnidade, string data, string texto, bool lida)
        {
            this.Id = id;
            this.Usuario = usuario;
            this.IdUnidade = idUnidade;
            this.Data = data;
            this.Texto = texto;
            this.Lida = lida;
        }
    }
}
