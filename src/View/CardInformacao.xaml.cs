/*
 * Fills a card with a metric's title and value and colors it against a target. It is gray when the
 * target is zero (no target set), blue when the value meets it and red otherwise. Whether the
 * target is met depends on AlertaAbaixoMeta.
 */
using ZendeVik.Enum;
using ZendeVik.Model;
using ZendeVik.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardInformacao : Frame
    {
        /// <summary>
        /// Blue marks a met target, red a missed one and gray no target; each color goes to both
        /// the background and the value text.
        /// </summary>
        string HexAzul = "#66a4cc";
        string HexVermelho = "#de5959";
        string HexCinza = "#959595";
        
        public CardInformacao(Informacao informacao, int conteudo, int meta, Nivel nivel)
        {
            InitializeComponent();

            //Frame
            Card.StyleId = $"{informacao.Descricao}|{nivel.Nome}";

            //Informacao
            Titulo.Text = informacao.Descricao;
            Conteudo.Text = informacao.TipoConteudo == TipoConteudoEnum.Tempo ? Utilidades.FormataHorario(conteudo.ToString()) : conteudo.ToString();

            //Meta
            if (meta.Equals(0))
            {
                this.Meta.Text = "Meta não definida";
                this.MetaBackground.BackgroundColor = Color.FromHex(HexCinza);
                this.Conteudo.TextColor = Color.FromHex(HexCinza);
                // Returning here skips the comparison, so a zero target never turns blue or red.
                return;
            }

            Meta.Text = informacao.TipoConteudo == TipoConteudoEnum.Tempo ? Utilidades.FormataHorario(meta.ToString()) : meta.ToString();
            //Aqui deve estar alerta abaixo ou acima da meta
            if ((informacao.AlertaAbaixoMeta && conteudo >= meta) || (!informacao.AlertaAbaixoMeta && conteudo <= meta))
            {
                this.MetaBackground.BackgroundColor = Color.FromHex(HexAzul);
                this.Conteudo.TextColor = Color.FromHex(HexAzul);
                return;
            }

            // Reached only on a miss, e.g. AlertaAbaixoMeta true, value 3, target 5; equality
            // counts as met either way.
            this.MetaBackground.BackgroundColor = Color.FromHex(HexVermelho);
            this.Conteudo.TextColor = Color.FromHex(HexVermelho);
        }
    }
}
