/*
 * Edits the targets of one indicator for all eight hierarchy levels, from Empresa down to Secao,
 * on one page. Each level has an int property for count indicators and a TimeSpan property for
 * time indicators, and the indicator's content type decides which set is used. Targets are stored
 * as properties keyed by "Meta", the level name and the indicator type name; for example
 * "MetaCidade" with Tma gives "MetaCidadeTma". CarregaMetas fills the properties at construction
 * and SalvarCommand writes all eight back.
 */
namespace ZendeVik.ViewModel
{
    using Acr.UserDialogs;
    using ZendeVik.Enum;
    using ZendeVik.Model;
    using ZendeVik.Util;
    using System;
    using Xamarin.Forms;

    class EditarMetaViewModel : ViewModelBase
    {
        /// <summary>
        /// Count targets per level, used when the content type is Quantidade.
        /// </summary>
        public int Empresa { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Pais { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Regiao { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Estado { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Regional { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Cidade { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Unidade { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Secao { get { return GetValue<int>(); } set { SetValue(value); } }

        /// <summary>
        /// Time targets per level, stored as whole seconds; for example, 1 hour 30 minutes is saved
        /// as 5400.
        /// </summary>
        public TimeSpan EmpresaTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }
        public TimeSpan PaisTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }
        public TimeSpan RegiaoTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }
        public TimeSpan EstadoTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }
        public TimeSpan RegionalTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }
        public TimeSpan CidadeTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }
        public TimeSpan UnidadeTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }
        public TimeSpan SecaoTempo { get { return GetValue<TimeSpan>(); } set { SetValue(value); } }

        /// <summary>
        /// Name of the indicator's TipoInformacao value, used as the suffix of every key this class
        /// reads and writes.
        /// </summary>
        private string propriedade;
        private TipoConteudoEnum tipoConteudo;

        /// <summary>
        /// CarregaMetas needs propriedade and tipoConteudo, so both are set before it runs.
        /// </summary>
        public EditarMetaViewModel(Page page, Informacao item) : base(page)
        {
            propriedade = item.TipoInformacao.ToString();
            tipoConteudo = item.TipoConteudo;
            CarregaMetas();
        }

        public Command SalvarCommand
        {
            get
            {
                return new Command(()=>
                {
                    // Every level is written on each save, so levels the user did not touch are
                    // rewritten with the values they loaded. Any content type other than
                    // Quantidade saves the TimeSpan properties.
                    bool quantidade = tipoConteudo.Equals(TipoConteudoEnum.Quantidade);
                    // The int cast drops fractions of a second.
                    Utilidades.AdicionaPropriedade("MetaEmpresa" + propriedade, quantidade ? Empresa : (int)EmpresaTempo.TotalSeconds);
                    Utilidades.AdicionaPropriedade("MetaPais" + propriedade, quantidade ? Pais : (int)PaisTempo.TotalSeconds);
                    Utilidades.AdicionaPropriedade("MetaRegiao" + propriedade, quantidade ? Regiao : (int)RegiaoTempo.TotalSeconds);
                    Utilidades.AdicionaPropriedade("MetaEstado" + propriedade, quantidade ? Estado : (int)EstadoTempo.TotalSeconds);
                    Utilidades.AdicionaPropriedade("MetaRegional" + propriedade, quantidade ? Regional : (int)RegionalTempo.TotalSeconds);
                    Utilidades.AdicionaPropriedade("MetaCidade" + propriedade, quantidade ? Cidade : (int)CidadeTempo.TotalSeconds);
                    Utilidades.AdicionaPropriedade("MetaUnidade" + propriedade, quantidade ? Unidade : (int)UnidadeTempo.TotalSeconds);
                    Utilidades.AdicionaPropriedade("MetaSecao" + propriedade, quantidade ? Secao : (int)SecaoTempo.TotalSeconds);

                    // The confirmation toast is shown and the page is popped only after all eight
                    // values are stored.
                    UserDialogs.Instance.Toast("Metas alteradas com sucesso!");
                    Navigation.PopAsync();
                }
                );
            }
        }

        /// <summary>
        /// Reads all eight targets for the indicator; a content type that is neither Quantidade nor
        /// Tempo loads nothing.
        /// </summary>
        private void CarregaMetas()
        {
            if (tipoConteudo.Equals(TipoConteudoEnum.Quantidade))
            {
                // Empresa
                var empresa = Utilidades.BuscaPropriedade("MetaEmpresa" + propriedade);
                // A missing count target shows as 0, so saving without changes stores 0 for that
                // level.
                Empresa = empresa != null ? (int)empresa : 0;

                // Pais
                var pais = Utilidades.BuscaPropriedade("MetaPais" + propriedade);
                Pais = pais != null ? (int)pais : 0;

                // Regiao
                var regiao = Utilidades.BuscaPropriedade("MetaRegiao" + propriedade);
                Regiao = regiao != null ? (int)regiao : 0;

                // Estado
                var estado = Utilidades.BuscaPropriedade("MetaEstado" + propriedade);
                Estado = estado != null ? (int)estado : 0;

                // Regional
                var regional = Utilidades.BuscaPropriedade("MetaRegional" + propriedade);
                Regional = regional != null ? (int)regional : 0;

                // Cidade
                var cidade = Utilidades.BuscaPropriedade("MetaCidade" + propriedade);
                Cidade = cidade != null ? (int)cidade : 0;

                // Unidade
                var unidade = Utilidades.BuscaPropriedade("MetaUnidade" + propriedade);
                Unidade = unidade != null ? (int)unidade : 0;

                // Secao
                var secao = Utilidades.BuscaPropriedade("MetaSecao" + propriedade);
                Secao = secao != null ? (int)secao : 0;
            }
            else if (tipoConteudo.Equals(TipoConteudoEnum.Tempo))
            {
                // Empresa
                var empresa = Utilidades.BuscaPropriedade("MetaEmpresa" + propriedade);
                // A missing time target leaves the TimeSpan property unchanged instead of
                // resetting it.
                EmpresaTempo = empresa != null ? TimeSpan.FromSeconds((int)empresa) : EmpresaTempo;

                // Pais
                var pais = Utilidades.BuscaPropriedade("MetaPais" + propriedade);
                PaisTempo = pais != null ? TimeSpan.FromSeconds((int)pais) : PaisTempo;

                // Regiao
                var regiao = Utilidades.BuscaPropriedade("MetaRegiao" + propriedade);
                RegiaoTempo = regiao != null ? TimeSpan.FromSeconds((int)regiao) : RegiaoTempo;

                // Estado
                var estado = Utilidades.BuscaPropriedade("MetaEstado" + propriedade);
                EstadoTempo = estado != null ? TimeSpan.FromSeconds((int)estado) : EstadoTempo;

                // Regional
                var regional = Utilidades.BuscaPropriedade("MetaRegional" + propriedade);
                RegionalTempo = regional != null ? TimeSpan.FromSeconds((int)regional) : RegionalTempo;

                // Cidade
                var cidade = Utilidades.BuscaPropriedade("MetaCidade" + propriedade);
                CidadeTempo = cidade != null ? TimeSpan.FromSeconds((int)cidade) : CidadeTempo;

                // Unidade
                var unidade = Utilidades.BuscaPropriedade("MetaUnidade" + propriedade);
                UnidadeTempo = unidade != null ? TimeSpan.FromSeconds((int)unidade) : UnidadeTempo;

                // Secao
                var secao = Utilidades.BuscaPropriedade("MetaSecao" + propriedade);
                SecaoTempo = secao != null ? TimeSpan.FromSeconds((int)secao) : SecaoTempo;
            }
        }
    }
}
