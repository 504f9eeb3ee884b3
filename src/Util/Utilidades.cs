/*
 * Holds app-wide static state and helpers shared by the screens. Key-value persistence goes to
 * Application.Current.Properties, saving after each change, or to CrossSettings, a separate store.
 * The level hierarchy runs from Empresa through Pais, Regiao, Estado, Regional, Cidade, Unidade
 * and Secao to Atendente. Helpers give display names, parent and child levels (skipping levels
 * switched off in Filtro), node lookup in ListaNos and access checks against Selecionados.
 * Informacoes is kept with active items before inactive ones, and its saved values and order keys
 * can be cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZendeVik.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Plugin.Settings;

namespace ZendeVik.Util
{
    public class Utilidades
    {
        public static Boolean TelaMontada = false;
        public static Nivel NivelRoot;
        /// <summary>
        /// Reordered in place with Move, so anything bound to the collection sees individual moves
        /// rather than a reset.
        /// </summary>
        public static ObservableCollection<Informacao> Informacoes { get; set; }
        /// <summary>
        /// AtualizaOrdemInformacoes rewrites Ordem only when the collection holds exactly this many
        /// items, which matches the 23 types cleared by LimparInformacoes.
        /// </summary>
        public static int QtdInformacoes = 23;

        /// <summary>
        /// Starting at MinValue makes the first ValidaUltimoToque check pass.
        /// </summary>
        public static DateTime LastTouch = DateTime.MinValue;

        public static List<Nivel> ListaNos = new List<Nivel>();

        public static Boolean AlertaAberto = false;

        /// <summary>
        /// True only when more than 1000 ms have passed since LastTouch, and it does not update
        /// LastTouch itself. A touch at 10:00:00.500 checked at 10:00:01.400 gives 900 ms, so
        /// false.
        /// </summary>
        public static bool ValidaUltimoToque()
        {
            var diff = DateTime.Now.Subtract(LastTouch).TotalMilliseconds;
            return diff > 1000;
        }

        /// <summary>
        /// Removing first lets an existing key be replaced, since Add would throw on a duplicate.
        /// The in-memory value changes at once, and the save is started without being awaited.
        /// </summary>
        public static void AdicionaPropriedade(string chave, object valor)
        {
            if (Application.Current.Properties.ContainsKey(chave))
            {
                Application.Current.Properties.Remove(chave);
            }

            Application.Current.Properties.Add(chave, valor);
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Writes to CrossSettings, a store separate from Application properties, so values set
        /// here are read back only through GetProp, not BuscaPropriedade.
        /// </summary>
        public static void AddProp(string key, string valor)
        {
            CrossSettings.Current.AddOrUpdateValue(key, valor);
        }

        /// <summary>
        /// Saves only when the key existed, so removing an absent key does nothing.
        /// </summary>
        public static void RemovePropriedade(string chave)
        {
            if (Application.Current.Properties.ContainsKey(chave))
            {
                Application.Current.Properties.Remove(chave);
                Application.Current.SavePropertiesAsync();
            }
        }

        public static void DelProp(string key)
        {
            CrossSettings.Current.Remove(key);
        }

        /// <summary>
        /// Returns null for an absent key, so callers that call ToString on the result throw when
        /// the key is missing.
        /// </summary>
        public static object BuscaPropriedade(string chave)
        {
            if (Application.Current.Properties.ContainsKey(chave))
            {
                return Application.Current.Properties[chave];
            }

            return null;
        }

        /// <summary>
        /// Chave da meta de um indicador em um nível: "Meta" + tipo + id + indicador. A seção leva
        /// também a sua unidade, pois o id de uma seção se repete entre as unidades.
        /// </summary>
        public static string ChaveMeta(Nivel nivel, Informacao informacao)
        {
            // IdPaiAnterior takes precedence over IdPai. For a section with Id 5, IdPaiAnterior
            // null and IdPai 12, the key is Meta, the type text, then 5_12, then the indicator
            // text. If both are null, only the underscore is added.
            string unidade = nivel.Tipo == Enum.NivelEnum.Secao ? "_" + (nivel.IdPaiAnterior ?? nivel.IdPai) : "";
            return "Meta" + nivel.Tipo + nivel.Id + unidade + informacao.TipoInformacao.ToString();
        }

        public static string GetProp(string key)
        {
            return CrossSettings.Current.GetValueOrDefault(key, "");
        }

        public static string FormataHorario(string conteudo)
        {
            // Int32.Parse throws on non-numeric text. The hh format shows only the hours
            // component, so 3725 gives 01:02:05, while 90000 gives 01:00:00 because the whole day
            // is dropped.
            return TimeSpan.FromSeconds(Int32.Parse(conteudo)).ToString(@"hh\:mm\:ss");
        }

        public static string TituloNivel(string nivel)
        {
            // Upper levels take their configurable names from LabelsNiveis, while Secao and
            // Atendente use fixed text. An unknown level gives an empty string, and a null
            // argument throws.
            if (nivel.Equals(Enum.NivelEnum.Empresa)) return "Nome " + LabelsNiveis.Empresa;
            if (nivel.Equals(Enum.NivelEnum.Pais)) return "Nome " + LabelsNiveis.Pais;
            if (nivel.Equals(Enum.NivelEnum.Regiao)) return "Nome " + LabelsNiveis.Regiao;
            if (nivel.Equals(Enum.NivelEnum.Estado)) return "Nome " + LabelsNiveis.Estado;
            if (nivel.Equals(Enum.NivelEnum.Regional)) return "Nome " + LabelsNiveis.Regional;
            if (nivel.Equals(Enum.NivelEnum.Cidade)) return "Nome " + LabelsNiveis.Cidade;
            if (nivel.Equals(Enum.NivelEnum.Unidade)) return "Nome " + LabelsNiveis.Unidade;
            if (nivel.Equals(Enum.NivelEnum.Secao)) return "Nome da Seção";
            if (nivel.Equals(Enum.NivelEnum.Atendente)) return "Nome do Atendente";

            return "";
        }

        public static string DescricaoNivel(string nivel)
        {
            if (nivel.Equals(Enum.NivelEnum.Empresa)) return LabelsNiveis.Empresa;
            if (nivel.Equals(Enum.NivelEnum.Pais)) return LabelsNiveis.Pais;
            if (nivel.Equals(Enum.NivelEnum.Regiao)) return LabelsNiveis.Regiao;
            if (nivel.Equals(Enum.NivelEnum.Estado)) return LabelsNiveis.Estado;
            if (nivel.Equals(Enum.NivelEnum.Regional)) return LabelsNiveis.Regional;
            if (nivel.Equals(Enum.NivelEnum.Cidade)) return LabelsNiveis.Cidade;
            if (nivel.Equals(Enum.NivelEnum.Unidade)) return LabelsNiveis.Unidade;
            if (nivel.Equals(Enum.NivelEnum.Secao)) return "Seção";
            if (nivel.Equals(Enum.NivelEnum.Atendente)) return "Atendente";

            return "";
        }

        /// <summary>
        /// Same mapping as DescricaoNivel but with plural labels; unknown levels give an empty
        /// string.
        /// </summary>
        public static string DescricaoNivelPlural(string nivel)
        {
            if (nivel.Equals(Enum.NivelEnum.Empresa)) return LabelsNiveis.Empresas;
            if (nivel.Equals(Enum.NivelEnum.Pais)) return LabelsNiveis.Paises;
            if (nivel.Equals(Enum.NivelEnum.Regiao)) return LabelsNiveis.Regioes;
            if (nivel.Equals(Enum.NivelEnum.Estado)) return LabelsNiveis.Estados;
            if (nivel.Equals(Enum.NivelEnum.Regional)) return LabelsNiveis.Regionais;
            if (nivel.Equals(Enum.NivelEnum.Cidade)) return LabelsNiveis.Cidades;
            if (nivel.Equals(Enum.NivelEnum.Unidade)) return LabelsNiveis.Unidades;
            if (nivel.Equals(Enum.NivelEnum.Secao)) return "Seções";
            if (nivel.Equals(Enum.NivelEnum.Atendente)) return "Atendentes";

            return "";
        }

        public static string FormataHorario(int horario)
        {
            return TimeSpan.FromSeconds(horario).ToString(@"hh\:mm\:ss");
        }

        public static string RemoveAcentos(string text)
        {
            // FormD splits an accented letter into its base letter plus a combining mark, and the
            // filter drops the marks, so Seção becomes Secao.
            return new string(text.Normalize(System.Text.NormalizationForm.FormD)
              .Where(ch => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch)
                != System.Globalization.UnicodeCategory.NonSpacingMark).ToArray());
        }

        public static string GetNivelSuperior(string Nivel)
        {
            // Walks one step up without consulting Filtro, unlike VerificaNivelAbaixo. Empresa,
            // Atendente and unknown levels give an empty string.
            if (Nivel.Equals(Enum.NivelEnum.Secao)) return Enum.NivelEnum.Unidade;
            if (Nivel.Equals(Enum.NivelEnum.Unidade)) return Enum.NivelEnum.Cidade;
            if (Nivel.Equals(Enum.NivelEnum.Cidade)) return Enum.NivelEnum.Regional;
            if (Nivel.Equals(Enum.NivelEnum.Regional)) return Enum.NivelEnum.Estado;
            if (Nivel.Equals(Enum.NivelEnum.Estado)) return Enum.NivelEnum.Regiao;
            if (Nivel.Equals(Enum.NivelEnum.Regiao)) return Enum.NivelEnum.Pais;
            if (Nivel.Equals(Enum.NivelEnum.Pais)) return Enum.NivelEnum.Empresa;
            return "";
        }

        /// <summary>
        /// When Filtro switches off the next level, the method recurses from that level to find the
        /// first enabled one below. With Regiao off and Estado on, Pais leads to Regiao, which
        /// gives Estado. Unidade always leads to Secao and Secao to Atendente, so a chain with
        /// every filterable level off ends at Secao. Atendente and unknown levels give an empty
        /// string.
        /// </summary>
        public static string VerificaNivelAbaixo(string tipo)
        {
            if (tipo.Equals(Enum.NivelEnum.Empresa))
            {
                if (Filtro == null || Filtro.Pais) return Enum.NivelEnum.Pais;
                else return VerificaNivelAbaixo(Enum.NivelEnum.Pais);
            }
            if (tipo.Equals(Enum.NivelEnum.Pais))
            {
                if (Filtro == null || Filtro.Regiao) return Enum.NivelEnum.Regiao;
                else return VerificaNivelAbaixo(Enum.NivelEnum.Regiao);
            }
            if (tipo.Equals(Enum.NivelEnum.Regiao))
            {
                if (Filtro == null || Filtro.Estado) return Enum.NivelEnum.Estado;
                else return VerificaNivelAbaixo(Enum.NivelEnum.Estado);
            }
            if (tipo.Equals(Enum.NivelEnum.Estado))
            {
                if (Filtro == null || Filtro.Regional) return Enum.NivelEnum.Regional;
                else return VerificaNivelAbaixo(Enum.NivelEnum.Regional);
            }
            if (tipo.Equals(Enum.NivelEnum.Regional))
            {
                if (Filtro == null || Filtro.Cidade) return Enum.NivelEnum.Cidade;
                else return VerificaNivelAbaixo(Enum.NivelEnum.Cidade);
            }
            if (tipo.Equals(Enum.NivelEnum.Cidade))
            {
                if (Filtro == null || Filtro.Unidade) return Enum.NivelEnum.Unidade;
                else return VerificaNivelAbaixo(Enum.NivelEnum.Unidade);
            }
            if (tipo.Equals(Enum.NivelEnum.Unidade)) return Enum.NivelEnum.Secao;
            if (tipo.Equals(Enum.NivelEnum.Secao)) return Enum.NivelEnum.Atendente;

            return "";
        }

        /// <summary>
        /// Section ids repeat across units, so when idPai is given a section must also match its
        /// parent. Otherwise the first node with that id and type is returned, or null if none
        /// matches.
        /// </summary>
        public static Nivel BuscaNivel(int id, string tipo, int? idPai = null)
        {
            if (tipo == Enum.NivelEnum.Secao && idPai != null)
            {
                return ListaNos.Find(x => x.Id == id && x.Tipo == tipo && x.IdPai == idPai);
            }

            return ListaNos.Find(x => x.Id == id && x.Tipo == tipo);
        }

        /// <summary>
        /// Only the six levels from Pais to Unidade can be switched off. Empresa, Secao, Atendente
        /// and unknown levels, and every level when Filtro is null, count as active.
        /// </summary>
        public static Boolean VerificaNivelAtivo(string tipo)
        {
            if(Filtro != null)
            {
                if (tipo == Enum.NivelEnum.Pais && !Filtro.Pais ||
                tipo == Enum.NivelEnum.Regiao && !Filtro.Regiao ||
                tipo == Enum.NivelEnum.Estado && !Filtro.Estado ||
                tipo == Enum.NivelEnum.Regional && !Filtro.Regional ||
                tipo == Enum.NivelEnum.Cidade && !Filtro.Cidade ||
                tipo == Enum.NivelEnum.Unidade && !Filtro.Unidade)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null list for a level means no restriction, while a non-null list requires the node's
        /// id, so an empty list rejects every node of that level. Sections must also match the
        /// unit. Empresa, Atendente and unknown levels are always accepted.
        /// </summary>
        public static Boolean VerificaNivelSelecionado(Nivel nivel)
        {
            var aux = new AcessoSelecionado();
            if (Selecionados != null)
            {
                if (nivel.Tipo == Enum.NivelEnum.Pais)
                {
                    if (Selecionados.Pais == null)
                        return true;

                    aux = Selecionados.Pais.Find(x => x.Id == nivel.Id);

                    if (aux != null)
                        return true;
                    else
                        return false;
                }
                if (nivel.Tipo == Enum.NivelEnum.Regiao)
                {
                    if (Selecionados.Regiao == null)
                        return true;

                    aux = Selecionados.Regiao.Find(x => x.Id == nivel.Id);

                    if (aux != null)
                        return true;
                    else
                        return false;
                }
                if (nivel.Tipo == Enum.NivelEnum.Estado)
                {
                    if (Selecionados.Estado == null)
                        return true;

                    aux = Selecionados.Estado.Find(x => x.Id == nivel.Id);

                    if (aux != null)
                        return true;
                    else
                        return false;
                }
                if (nivel.Tipo == Enum.NivelEnum.Regional)
                {
                    if (Selecionados.Regional == null)
                        return true;

                    aux = Selecionados.Regional.Find(x => x.Id == nivel.Id);

                    if (aux != null)
                        return true;
                    else
                        return false;
                }
                if (nivel.Tipo == Enum.NivelEnum.Cidade)
                {
                    if (Selecionados.Cidade == null)
                        return true;

                    aux = Selecionados.Cidade.Find(x => x.Id == nivel.Id);

                    if (aux != null)
                        return true;
                    else
                        return false;
                }
                if (nivel.Tipo == Enum.NivelEnum.Unidade)
                {
                    if (Selecionados.Unidade == null)
                        return true;

                    aux = Selecionados.Unidade.Find(x => x.Id == nivel.Id);

                    if (aux != null)
                        return true;
                    else
                        return false;
                }
                if (nivel.Tipo == Enum.NivelEnum.Secao)
                {
                    // Uses the same unit choice as ChaveMeta. This line runs before the
                    // Selecionados.Secao check, so a section with both parent ids null throws
                    // here.
                    int idPai = nivel.IdPaiAnterior != null ? nivel.IdPaiAnterior.Value : nivel.IdPai.Value;

                    if (Selecionados.Secao == null)
                        return true;

                    aux = Selecionados.Secao.Find(x => x.Id == nivel.Id && x.IdUnidade == idPai);

                    if (aux != null)
                        return true;
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// These start as new instances, so the null checks on Filtro and Selecionados take effect
        /// only after one of them is assigned null.
        /// </summary>
        public static AcessoParametros Parametros = new AcessoParametros();
        public static AcessoFiltro Filtro = new AcessoFiltro();
        public static List<AcessoPerfil> Perfis = new List<AcessoPerfil>();
        public static AcessoPerfil Perfil = new AcessoPerfil();
        public static AcessoSelecionados Selecionados = new AcessoSelecionados();
        public static Labels LabelsNiveis = new Labels();
        public static LabelsIndicadores LabelsIndicadores = new LabelsIndicadores();


        /// <summary>
        /// Finds the first index where an inactive item is directly followed by an active one. It
        /// returns -1 when every active item already precedes every inactive one, and also for an
        /// empty collection, because the loop bound is then -1.
        /// </summary>
        public static int VerificaOrdemInformacoes()
        {
            int i;
            for (i = 0; i < Informacoes.Count - 1; i++)
            {
                if (!Informacoes[i].Ativo && Informacoes[i + 1].Ativo)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each Move swaps an inactive item with the active one after it, so active items move to
        /// the front and each group keeps its relative order. For A off, B on, C on: index 0 gives
        /// B A C, then index 1 gives B C A, then -1. Ordem is set to each item's position only when
        /// the count equals QtdInformacoes.
        /// </summary>
        public static void AtualizaOrdemInformacoes()
        {
            int minusOne = VerificaOrdemInformacoes();

            while (minusOne != -1)
            {
                Informacoes.Move(minusOne, minusOne + 1);
                minusOne = VerificaOrdemInformacoes();
            }

            if (Informacoes.Count == QtdInformacoes)
            {
                for (int i = 0; i < Informacoes.Count; i++)
                {
                    Informacoes[i].Ordem = Informacoes.IndexOf(Informacoes[i]) ;
                }
            }
        }

        public static void LimparInformacoes()
        {
            // For each of the 23 types, clears both the stored value and its Ordem key, and each
            // key that existed triggers its own save.
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.AtendimentoReal);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.Atendimentos);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.EmAtendimento);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.EsperaReal);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.SenhasNaFila);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.GuichesSuspensos);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.Tma);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.GuichesAtendendo);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.GuichesLogados);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.MaxCongelamento);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.SenhasAtendidas);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.SenhasCanceladas);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.TotalSenhasCongeladas);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.SenhasDescongeladas);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.Tmc);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.Tme);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.Tmpe);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.SenhasNaoAtendidas);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.SenhasFinalizadas);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.ClientesAtendidos);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.TmaReal);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.TmaEfetivo);
            Utilidades.RemovePropriedade(Enum.TipoInformacaoEnum.TmeEfetivo);
        }

        /// <summary>
        /// Passing the type selects this overload over the string one. It builds the keys from the
        /// type's ToString text, once bare and once with the Ordem prefix.
        /// </summary>
        private static void RemovePropriedade(Enum.TipoInformacaoEnum tipoInformacao)
        {
            Utilidades.RemovePropriedade(tipoInformacao.ToString());
            Utilidades.RemovePropriedade("Ordem" + tipoInformacao.ToString());
        }
    }
}
