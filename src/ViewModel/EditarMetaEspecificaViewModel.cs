/*
 * Edits the target for one level and one indicator, kept as a single stored property under the key
 * from Utilidades.ChaveMeta. CarregaMetas loads it into Meta or MetaTempo depending on the
 * indicator's content type, and SalvarCommand writes it back and closes the page.
 */
namespace ZendeVik.ViewModel
{
    using Acr.UserDialogs;
    using ZendeVik.Enum;
    using ZendeVik.Model;
    using ZendeVik.Util;
    using System;
    using Xamarin.Forms;

    class EditarMetaEspecificaViewModel : ViewModelBase
    {
        /// <summary>
        /// Target for count indicators; MetaTempo holds the target for time indicators.
        /// </summary>
        public int Meta { get { return GetValue<int>(); } set { SetValue(value); } }
        public TimeSpan MetaTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }

        private Nivel Nivel;
        private Informacao Informacao;

        public EditarMetaEspecificaViewModel(Page page, Nivel nivel, Informacao informacao) : base(page)
        {
            Nivel = nivel;
            Informacao = informacao;
            // CarregaMetas reads Nivel and Informacao, so both are assigned first.
            CarregaMetas();
        }

        public Command SalvarCommand
        {
            get
            {
                // Any content type other than Quantidade is saved from MetaTempo.
                return new Command(() =>
                {
                    // The key comes from Utilidades.ChaveMeta, as in CarregaMetas and Home. Time
                    // targets are stored as whole seconds, so fractions of a second are dropped.
                    Utilidades.AdicionaPropriedade(Utilidades.ChaveMeta(Nivel, Informacao), Informacao.TipoConteudo.Equals(TipoConteudoEnum.Quantidade) ? Meta : (int)MetaTempo.TotalSeconds);
                    UserDialogs.Instance.Toast("Meta alterada com sucesso!");
                    Navigation.PopAsync();
                }
                );
            }
        }

        private void CarregaMetas()
        {
            // A missing count target loads as 0, a missing time target leaves MetaTempo unchanged,
            // and other content types load nothing.
            if (Informacao.TipoConteudo.Equals(TipoConteudoEnum.Quantidade))
            {
                var meta = Utilidades.BuscaPropriedade(Utilidades.ChaveMeta(Nivel, Informacao));
                Meta = meta != null ? (int)meta : 0;
            }
            else if(Informacao.TipoConteudo.Equals(TipoConteudoEnum.Tempo))
            {
                var meta = Utilidades.BuscaPropriedade(Utilidades.ChaveMeta(Nivel, Informacao));
                MetaTempo = meta != null ? TimeSpan.FromSeconds((int)meta) : MetaTempo;
            }
        }
    }
}
