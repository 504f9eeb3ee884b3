// Stand-in do telefone e da plataforma (renderizador) do Xamarin.Forms, que não se têm aqui:
// o que o renderizador faria com a árvore de elementos: mostrá-la (em texto, um elemento por
// linha) e achar nela o que o usuário toca, segura, liga ou preenche.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MultiGestureViewPlugin;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Refractored.XamForms.PullToRefresh;

namespace Phone
{
    /// <summary>Algo que aparece na tela e mostra um texto: um elemento, um item da barra ou uma linha de lista.</summary>
    public class Alvo
    {
        public Element Elemento;
        public string Texto;
        public override string ToString() => Texto;
    }

    public static class Tela
    {
        /// <summary>A página que a pilha mostra: numa navegação, a última da pilha (como o renderizador do Android), mesmo que CurrentPage diga outra.</summary>
        public static Page Filha(Page pagina) => pagina switch
        {
            NavigationPage n when n.Pages.Any() => n.Pages.Last(),
            IPageContainer<Page> c => c.CurrentPage,
            _ => null,
        };

        public static Page Folha(Page pagina) => Filha(pagina) is Page filha ? Folha(filha) : pagina;

        public static Page Raiz(Application app) => app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;

        public static NavigationPage Navegacao(Page folha) => folha?.Parent as NavigationPage;

        /// <summary>
        /// Only IsVisible counts here, up to the enclosing page; an element with zero opacity or
        /// zero size, which the renderer would not show, still counts as visible.
        /// </summary>
        public static bool Visivel(Element e)
        {
            for (; e != null && !(e is Page); e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        /// <summary>Os filhos de um elemento na ordem em que aparecem: a grade por linha e coluna, a lista pelas suas células.</summary>
        public static IEnumerable<Element> Filhos(Element e)
        {
            switch (e)
            {
                case ContentPage p:
                    return p.Content == null ? Enumerable.Empty<Element>() : new Element[] { p.Content };
                case Page p:
                    return Enumerable.Empty<Element>();
                case ListView lista:
                    return Celulas(lista);
                case TableView tabela:
                    return tabela.Root?.SelectMany(s => s.Cast<Element>()) ?? Enumerable.Empty<Element>();
                case BadgeView.Shared.BadgeView _:
                    return Enumerable.Empty<Element>();
                case ViewCell celula:
                    return celula.View == null ? Enumerable.Empty<Element>() : new Element[] { celula.View };
                case Grid grade:
                    // Children come out by row, then column, then the order they were added; row
                    // and column spans play no part, so this is a reading order, not the drawn
                    // layout.
                    return grade.Children.Select((c, i) => (c, i)).OrderBy(t => Grid.GetRow(t.c)).ThenBy(t => Grid.GetColumn(t.c)).ThenBy(t => t.i).Select(t => (Element)t.c);
                case Layout l:
                    return ((IElementController)l).LogicalChildren.ToList();
                default:
                    return Enumerable.Empty<Element>();
            }
        }

        /// <summary>
        /// Every templated item is listed, not only the rows that would fit on the screen, since
        /// nothing here scrolls or recycles cells.
        /// </summary>
        public static IEnumerable<Element> Celulas(ListView lista)
        {
            var itens = lista.TemplatedItems;
            for (int i = 0; i < itens.Count; i++)
                yield return itens[i];
        }

        /// <summary>Todos os elementos visíveis de uma subárvore, em ordem, a raiz primeiro.</summary>
        public static IEnumerable<Element> Descendentes(Element raiz)
        {
            if (raiz is VisualElement v && !v.IsVisible)
                yield break;
            yield return raiz;
            foreach (var filho in Filhos(raiz).ToList())
                foreach (var d in Descendentes(filho))
                    yield return d;
        }

        public static bool Tocavel(Element e) =>
            e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        public static string Arquivo(ImageSource fonte) => fonte switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            null => null,
            _ => fonte.ToString(),
        };

        public static string TextoDe(Label l)
        {
            if (l.FormattedText != null)
                return string.Concat(l.FormattedText.Spans.Select(s => s.Text));
            return l.Text;
        }

        /// <summary>O nome x:Name de um elemento, lido no escopo de nomes em que a página o registrou.</summary>
        public static string Nome(Element e)
        {
            for (Element escopo = e; escopo != null; escopo = escopo.Parent)
            {
                if (NameScope.GetNameScope(escopo) is NameScope ns)
                {
                    var campo = typeof(NameScope).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(f => typeof(IDictionary).IsAssignableFrom(f.FieldType));
                    if (campo?.GetValue(ns) is IDictionary nomes)
                        foreach (DictionaryEntry par in nomes)
                            if (ReferenceEquals(par.Value, e))
                                return (string)par.Key;
                }
            }
            return null;
        }

        public static string NomeDeCor(Color cor, bool soAlertas)
        {
            if (cor.IsDefault || cor.A < 0.1)
                return null;
            double h = cor.Hue * 360, s = cor.Saturation, l = cor.Luminosity;
            if (s < 0.15 || l < 0.08 || l > 0.95)
                return !soAlertas && l > 0.25 && l < 0.8 ? "cinza" : null;
            string nome = h < 15 || h >= 330 ? "vermelho" : h < 40 ? "laranja" : h < 70 ? "amarelo" : h < 170 ? "verde" : h < 260 ? "azul" : "roxo";
            return soAlertas && (nome == "azul" || nome == "roxo") ? null : nome;
        }

        static string Placeholder(View v) => v switch
        {
            Entry en => en.Placeholder,
            SearchBar sb => sb.Placeholder,
            Editor ed => ed.Placeholder,
            _ => null,
        };

        static string Campo(View v) => string.IsNullOrEmpty(Placeholder(v)) ? Nome(v) : Placeholder(v);

        /// <summary>Como um elemento folha aparece numa linha; null se não mostra nada por si.</summary>
        public static string Ficha(Element e, bool comCor = true)
        {
            switch (e)
            {
                case BadgeView.Shared.BadgeView b:
                    return string.IsNullOrEmpty(b.Text) ? null : $"[badge {b.Text}]";
                case Label l:
                    var texto = TextoDe(l);
                    if (string.IsNullOrWhiteSpace(texto))
                        return null;
                    var cor = comCor ? NomeDeCor(l.TextColor, true) ?? NomeDeCor(l.BackgroundColor, true) : null;
                    if (l.FontAttributes.HasFlag(FontAttributes.Bold))
                        cor = cor == null ? "negrito" : cor + ", negrito";
                    return cor == null ? texto : $"{texto} ({cor})";
                case Button b:
                    return $"[botão {b.Text}]" + (b.IsEnabled ? "" : " (desabilitado)");
                case Entry en:
                    return Preenchido("campo", en, en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text);
                case SearchBar sb:
                    return Preenchido("busca", sb, sb.Text);
                case Editor ed:
                    return Preenchido("texto", ed, ed.Text);
                case TimePicker tp:
                    return Preenchido("hora", tp, tp.Time.ToString(@"hh\:mm\:ss"));
                case Switch sw:
                    return sw.IsToggled ? "[ligado]" : "[desligado]";
                case ActivityIndicator ai:
                    return ai.IsRunning ? "[girando]" : null;
                case Image img when Tocavel(img):
                    return $"[imagem {Arquivo(img.Source)}]";
                default:
                    return null;
            }
        }

        static string Preenchido(string tipo, View v, string valor)
        {
            var nome = Campo(v);
            var cabeca = nome == null ? $"[{tipo}]" : $"[{tipo} {nome}]";
            return string.IsNullOrEmpty(valor) ? cabeca : $"{cabeca} {valor}";
        }

        /// <summary>As fichas de uma subárvore numa linha só, com a cor da meta (a primeira cor de destaque que houver).</summary>
        public static string Linha(Element raiz, bool comCor)
        {
            var elementos = Descendentes(raiz).ToList();
            var fichas = elementos.Select(e => Ficha(e, !comCor)).Where(f => f != null).ToList();
            var linha = string.Join(" | ", fichas);
            if (comCor)
            {
                var cor = elementos.OfType<VisualElement>()
                    .SelectMany(v => new[] { v is Label l ? l.TextColor : Color.Default, v.BackgroundColor })
                    .Select(c => NomeDeCor(c, false)).FirstOrDefault(n => n != null);
                if (cor != null)
                    linha += $" ({cor})";
            }
            return linha;
        }

        public static void Mostrar(Element e, List<string> linhas)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            switch (e)
            {
                case MultiGestureView card:
                    linhas.Add("[card] " + Linha(card, true));
                    return;
                case Layout l when Tocavel(l) && !(l is BadgeView.Shared.BadgeView):
                    linhas.Add("[toque] " + Linha(l, true));
                    return;
                // All rows of the list are printed at once, where a real screen would show only
                // those in view.
                case ListView lista:
                    var n = 0;
                    foreach (var celula in Celulas(lista))
                    {
                        linhas.Add("- " + Linha(celula, false));
                        n++;
                    }
                    if (n == 0)
                        linhas.Add("(lista vazia)");
                    if (lista.IsRefreshing)
                        linhas.Add("[atualizando]");
                    return;
                case TableView tabela:
                    foreach (var secao in tabela.Root ?? new TableRoot())
                    {
                        if (!string.IsNullOrEmpty(secao.Title))
                            linhas.Add("# " + secao.Title);
                        foreach (var celula in secao)
                            linhas.Add("- " + Linha(celula, false));
                    }
                    return;
                case PullToRefreshLayout p when p.IsRefreshing:
                    linhas.Add("[atualizando]");
                    break;
            }
            var ficha = Ficha(e);
            if (ficha != null)
                linhas.Add(ficha);
            foreach (var filho in Filhos(e).ToList())
                Mostrar(filho, linhas);
        }

        /// <summary>O que a página no topo mostra, com a barra de título da navegação.</summary>
        public static List<string> Pagina(Page folha)
        {
            var linhas = new List<string>();
            var titulo = string.IsNullOrEmpty(folha.Title) ? "" : " — " + folha.Title;
            linhas.Add($"=== {NomeDaPagina(folha)}{titulo} ===");
            var nav = Navegacao(folha);
            if (nav != null && nav.StackDepth > 1 && NavigationPage.GetHasNavigationBar(folha) && NavigationPage.GetHasBackButton(folha))
                linhas.Add("[voltar]");
            var acoes = Acoes(folha).Select(t => t.Text).ToList();
            if (acoes.Count > 0)
                linhas.Add("[ações] " + string.Join(" | ", acoes));
            Mostrar(folha, linhas);
            return linhas;
        }

        public static string NomeDaPagina(Page folha)
        {
            if (folha.Parent is CarouselPage c)
                return $"{c.GetType().Name} ({c.Children.IndexOf((ContentPage)folha) + 1}/{c.Children.Count})";
            return folha.GetType().Name;
        }

        public static IEnumerable<ToolbarItem> Acoes(Page folha)
        {
            var itens = folha.ToolbarItems.AsEnumerable();
            for (var p = folha.Parent as Page; p != null; p = p.Parent as Page)
                itens = itens.Concat(p.ToolbarItems);
            return itens.Where(t => !string.IsNullOrEmpty(t.Text));
        }

        /// <summary>O que mostra um texto: o que diz a ficha, o texto de um rótulo ou botão, o arquivo de uma imagem.</summary>
        static IEnumerable<string> Textos(Element e)
        {
            switch (e)
            {
                case Label l: yield return TextoDe(l); break;
                case Button b: yield return b.Text; break;
                case BadgeView.Shared.BadgeView b: yield return b.Text; break;
                case Image img:
                    var arquivo = Arquivo(img.Source);
                    yield return arquivo;
                    if (arquivo != null && arquivo.Contains('.'))
                        yield return arquivo.Substring(0, arquivo.LastIndexOf('.'));
                    break;
                case ToolbarItem t: yield return t.Text; break;
            }
        }

        /// <summary>O elemento mais interno que mostra o texto, por igualdade primeiro e depois por conteúdo.</summary>
        public static Element Achar(IEnumerable<Element> elementos, string texto)
        {
            var lista = elementos.ToList();
            bool Igual(string t) => t != null && string.Equals(t.Trim(), texto, StringComparison.OrdinalIgnoreCase);
            bool Contem(string t) => t != null && t.Contains(texto, StringComparison.OrdinalIgnoreCase);
            return lista.FirstOrDefault(e => Textos(e).Any(Igual)) ?? lista.FirstOrDefault(e => Textos(e).Any(Contem));
        }

        public static IEnumerable<Element> Tudo(Page folha) => Acoes(folha).Cast<Element>().Concat(Descendentes(folha));

        /// <summary>Acha "A > B": B dentro do menor trecho da tela que contém A (a linha de uma lista, por exemplo).</summary>
        public static Element AcharComEscopo(Page folha, string texto)
        {
            var partes = texto.Split(" > ", 2);
            if (partes.Length == 1)
                return Achar(Tudo(folha), texto.Trim());
            var ancora = Achar(Tudo(folha), partes[0].Trim());
            for (var e = ancora; e != null; e = e.Parent)
            {
                var achado = Achar(Descendentes(e), partes[1].Trim());
                if (achado != null)
                    return achado;
                if (e is Page || e is Cell)
                    break;
            }
            return null;
        }

        public static IEnumerable<Element> Ancestrais(Element e)
        {
            for (; e != null; e = e.Parent)
            {
                yield return e;
                if (e is Page)
                    yield break;
            }
        }

        /// <summary>Os campos onde se digita, pelos nomes com que o usuário os chama: placeholder, x:Name ou o rótulo que vem logo antes.</summary>
        public static View AcharCampo(Page folha, string nome)
        {
            var legendas = new List<(View campo, string legenda)>();
            string legenda = null;
            foreach (var e in Descendentes(folha))
                if (e is Label l)
                    legenda = TextoDe(l);
                else if (e is Entry || e is SearchBar || e is Editor || e is TimePicker)
                    legendas.Add(((View)e, legenda));
            bool Igual(string t) => t != null && string.Equals(t.Trim(), nome, StringComparison.OrdinalIgnoreCase);
            return legendas.Select(p => p.campo).FirstOrDefault(c => Igual(Nome(c)) || Igual(Placeholder(c)))
                ?? legendas.FirstOrDefault(p => Igual(p.legenda)).campo
                ?? legendas.Select(p => p.campo).FirstOrDefault(c => c is SearchBar && Igual("busca"))
                ?? legendas.Select(p => p.campo).FirstOrDefault(c => nome.Length > 2 && Placeholder(c)?.Contains(nome, StringComparison.OrdinalIgnoreCase) == true);
        }
    }
}
