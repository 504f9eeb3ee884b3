/*
 * Help page that explains the indicator names: the constructor builds the XAML layout, attaches an
 * AjudaViewModel created with this page, then writes a caption into each named label. All captions
 * but one come from LabelsIndicadores, so the help text matches the names used there.
 */
using ZendeVik.ViewModel;
using ZendeVik.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZendeVik.Util.Utilidades;

namespace ZendeVik.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ajuda : ContentPage
    {
        public Ajuda()
        {
            // Must run first, because it creates the named label fields; assigning their Text
            // before this would hit null references.
            InitializeComponent();

            BindingContext = new AjudaViewModel(this);

            // These are one-time copies, not bindings, so a later change to a LabelsIndicadores
            // value won't update a page that is already built.
            AtendimentoReal.Text = LabelsIndicadores.AtendimentoReal;
            Atendimentos.Text = LabelsIndicadores.Atendimentos;
            EmAtendimento.Text = LabelsIndicadores.EmAtendimento;
            TempoEsperaReal.Text = LabelsIndicadores.EsperaReal;
            // The only caption given as a literal instead of a LabelsIndicadores value.
            GuichesAtendendo.Text = "Guichês Atendendo";
            GuichesLogados.Text = LabelsIndicadores.GuichesLogados;
            MaiorTempoCong.Text = LabelsIndicadores.TMaxCong;
            SenhasAtendidas.Text = LabelsIndicadores.SenhasAtendidas;
            SenhasCanceladas.Text = LabelsIndicadores.SenhasCanceladas;
            SenhasCongeladas.Text = LabelsIndicadores.SenhasCongeladas;
            TotalDescong.Text = LabelsIndicadores.SenhasDescongeladas;
            SenhasNaFila.Text = LabelsIndicadores.SenhasFila;
            GuichesSuspensos.Text = LabelsIndicadores.GuichesSusp;
            TempoMedioCong.Text = LabelsIndicadores.TMedCong;
            TempoMedioAtend.Text = LabelsIndicadores.Tma;
            TempoMedioEspera.Text = LabelsIndicadores.TMedEspera;
            TempoMedioPerm.Text = LabelsIndicadores.Tmp;
            SenhasNaoAtendidas.Text = LabelsIndicadores.SenhasNaoAtendidas;
            SenhasFinalizadas.Text = LabelsIndicadores.SenhasFinalizadas;
            ClientesAtendidos.Text = LabelsIndicadores.ClientesAtendidos;
            TmaReal.Text = LabelsIndicadores.TmaReal;
            TmaEfetivo.Text = LabelsIndicadores.TmaEfetivo;
            TmeEfetivo.Text = LabelsIndicadores.TmeEfetivo;
        }
    }
}
