/*
 * Reorders the informacao entries on a settings screen. An active entry moves one place up or
 * down, and after each move both swapped entries have their Ordem reset to their new indexes. A
 * toast confirms each move that happens; an inactive entry or a move out of range does nothing.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using ZendeVik.Model;
using ZendeVik.Util;

namespace ZendeVik.ViewModel
{
    class ConfiguracoesViewModel : ViewModelBase
    {
        public ObservableCollection<Informacao> Informacoes { get; set; }

        public ConfiguracoesViewModel(Page page) : base(page)
        {
            Informacoes = Utilidades.Informacoes;
        }

        public Command<Informacao> SubirPropriedadeCommand
        {
            get
            {
                return new Command<Informacao>((Informacao informacao) =>
                {
                    if (informacao.Ativo)
                    {
                        var indexOriginal = Informacoes.IndexOf(informacao);
                        // IndexOf gives 0 for the top entry and -1 for an entry not in the list;
                        // neither passes, so nothing moves.
                        if (indexOriginal > 0)
                        {
                            var indexNovo = indexOriginal - 1;
                            Informacoes.Move(indexOriginal, indexNovo);
                            informacao.Ordem = indexNovo;
                            // After Move, the old index holds the displaced neighbour. For
                            // example, moving index 2 up sets the moved entry's Ordem to 1 and the
                            // former index-1 entry, now at 2, to 2.
                            Informacoes[indexOriginal].Ordem = indexOriginal;
                            UserDialogs.Instance.Toast("Ordem alterada com sucesso!");
                        }
                    }
                });
            }
        }

        public Command<Informacao> DescerPropriedadeCommand
        {
            get
            {
                return new Command<Informacao>((Informacao informacao) =>
                {
                    if (informacao.Ativo)
                    {
                        var indexOriginal = Informacoes.IndexOf(informacao);
                        // The upper bound comes from Utilidades.QtdInformacoes, not
                        // Informacoes.Count.
                        if (indexOriginal < Utilidades.QtdInformacoes - 1)
                        {
                            var indexNovo = indexOriginal + 1;
                            // Moving down happens only when the neighbour below is active, so an
                            // active entry never swaps past an inactive one in this direction.
                            if (Informacoes[indexNovo].Ativo)
                            {
                                Informacoes.Move(indexOriginal, indexNovo);
                                informacao.Ordem = indexNovo;
                                Informacoes[indexOriginal].Ordem = indexOriginal;
                                UserDialogs.Instance.Toast("Ordem alterada com sucesso!");
                            }
                        }
                    }
                });
            }
        }
    }
}
