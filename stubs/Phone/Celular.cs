// Stand-in do telefone e da plataforma (renderizador) do Xamarin.Forms, que não se têm aqui:
// liga o app como a plataforma faria (ciclo de vida, páginas que aparecem e somem) e executa os
// comandos do usuário, uma linha de cada vez, escrevendo o que acontece.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Com.OneSignal;
using MultiGestureViewPlugin;
using Plugin.Badge;
using Plugin.ContactService;
using Plugin.Messaging;
using Plugin.Permissions;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Celular
    {
        readonly object trava = new object();
        readonly TextWriter saida;
        readonly ConditionalWeakTable<Page, object> observadas = new ConditionalWeakTable<Page, object>();
        readonly NavegacaoDaPlataforma navegacao = new NavegacaoDaPlataforma();
        readonly Stopwatch relogio = Stopwatch.StartNew();
        StringBuilder captura;
        long ultimoGesto;
        long ultimaTroca;
        Page visivel;

        public LacoPrincipal Laco { get; }
        public Aparelho Aparelho { get; }
        public Application App { get; private set; }
        public string Pasta { get; }
        public int OciosoMs { get; set; } = 250;
        public int AssentarMaximoMs { get; set; } = 5000;
        public int EsperaSegundos { get; set; } = 10;
        public int RitmoMs { get; set; } = 1100;

        public Celular(string pasta, TextWriter saida)
        {
            this.saida = saida;
            Pasta = Path.GetFullPath(pasta);
            Directory.CreateDirectory(Pasta);
            // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so the app's
            // ZendeVik.db3 lands inside Pasta; where that does not hold, the warning below names
            // the folder actually used.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Pasta);
            var dados = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (Path.GetFullPath(dados).TrimEnd('/') != Pasta.TrimEnd('/'))
                Escrever($"[aviso do telefone] os dados locais ficam em {dados}, fora de {Pasta}");

            Laco = new LacoPrincipal();
            Laco.Erro += e => Escrever(Descrever(e));
            Laco.DepoisDeCada += Reconciliar;
            Device.PlatformServices = new ServicosPlataforma(Laco, Escrever);
            Device.Info = new InfoAparelho();
            Device.SetIdiom(TargetIdiom.Phone);
            PropriedadesEmArquivo.Arquivo = Path.Combine(Pasta, "propriedades.json");
            DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
            DependencyService.Register<IDeserializer, PropriedadesEmArquivo>();

            var agenda = Environment.GetEnvironmentVariable("ZENDEVIK_AGENDA") ?? Path.Combine(AppContext.BaseDirectory, "agenda.txt");
            Aparelho = new Aparelho(Escrever, Pasta, agenda);
            UserDialogs.Instance = Aparelho;
            CrossBadge.Current = Aparelho;
            CrossMessaging.Current.PhoneDialer = Aparelho;
            CrossContactService.Current = Aparelho;
            CrossPermissions.Current = Aparelho;
        }

        public void Escrever(string linha)
        {
            lock (trava)
            {
                saida.WriteLine(linha);
                saida.Flush();
                captura?.AppendLine(linha);
            }
        }

        static string Descrever(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            var onde = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("ZendeVik."));
            return $"[erro] {e.GetType().Name}: {e.Message}" + (onde == null ? "" : $" ({onde})");
        }

        /// <summary>Cria o App na thread principal e o inicia, como a plataforma faz ao abrir a atividade.</summary>
        public void Ligar(Func<Application> criar)
        {
            Laco.Executar(() =>
            {
                App = criar();
                App.NavigationProxy.Inner = navegacao;
                App.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName != nameof(Application.MainPage))
                        return;
                    navegacao.Limpar();
                    Reconciliar();
                };
                App.ModalPushed += (s, e) => Reconciliar();
                App.ModalPopped += (s, e) => Reconciliar();
                Reconciliar();
                App.SendStart();
            });
            Assentar();
        }

        void Observar(Page pagina)
        {
            if (pagina == null || !observadas.TryAdd(pagina, null))
                return;
            switch (pagina)
            {
                case NavigationPage nav:
                    nav.Pushed += (s, e) => Reconciliar();
                    nav.Popped += (s, e) => Reconciliar();
                    nav.PoppedToRoot += (s, e) => Reconciliar();
                    nav.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(NavigationPage.CurrentPage)) Reconciliar(); };
                    break;
                case CarouselPage carrossel:
                    carrossel.CurrentPageChanged += (s, e) => Reconciliar();
                    break;
            }
        }

        /// <summary>Manda Disappearing à página que saiu do topo e Appearing à que chegou.</summary>
        void Reconciliar()
        {
            if (App == null)
                return;
            if (!Laco.NaThread)
            {
                Laco.Postar(Reconciliar);
                return;
            }
            Observar(App.MainPage);
            foreach (var modal in App.NavigationProxy.ModalStack)
                Observar(modal);
            var raiz = Tela.Raiz(App);
            for (var p = raiz; p != null; p = Tela.Filha(p))
                Observar(p);
            var folha = raiz == null ? null : Tela.Folha(raiz);
            if (folha == visivel)
                return;
            var antiga = visivel;
            visivel = folha;
            Interlocked.Exchange(ref ultimaTroca, relogio.ElapsedMilliseconds);
            // Platform renderers set IsPlatformEnabled when they draw a page. Here it is set on
            // the visible page and each parent page just before Appearing is sent.
            for (var p = folha; p != null; p = p.Parent as Page)
                p.IsPlatformEnabled = true;
            antiga?.SendDisappearing();
            folha?.SendAppearing();
        }

        void Assentar() => Laco.Assentar(OciosoMs, AssentarMaximoMs);

        Page Folha() => Tela.Folha(Tela.Raiz(App));

        List<string> Tela_()
        {
            var linhas = Tela.Pagina(Folha());
            if (Aparelho.Carregando != null)
                linhas.Add("[carregando] " + Aparelho.Carregando);
            linhas.AddRange(Aparelho.Abertos.Select(d => d.ToString()));
            return linhas;
        }

        public List<string> LerTela()
        {
            for (int tentativa = 0; ; tentativa++)
            {
                try { return Laco.Executar(Tela_); }
                catch (InvalidOperationException) when (tentativa < 3) { Thread.Sleep(50); }
            }
        }

        void MostrarTela() => LerTela().ForEach(Escrever);

        /// <summary>Executa uma linha de comando e devolve o que ela escreveu.</summary>
        public string Executar(string linha)
        {
            lock (trava) captura = new StringBuilder();
            Escrever("> " + linha);
            var antes = Laco.Executar(() => Folha());
            try
            {
                var partes = linha.Trim().Split(' ', 2);
                var verbo = partes[0].ToLowerInvariant();
                var resto = partes.Length > 1 ? partes[1].Trim() : "";
                if (verbo.Length > 0 && !verbo.StartsWith("#"))
                    Comando(verbo, resto);
            }
            catch (Exception e)
            {
                Escrever(Descrever(e));
            }
            var depois = Laco.Executar(() => Folha());
            if (depois != antes && depois != null)
                Escrever($"[nova tela] {Tela.NomeDaPagina(depois)}" + (string.IsNullOrEmpty(depois.Title) ? "" : " — " + depois.Title));
            lock (trava)
            {
                var texto = captura.ToString();
                captura = null;
                return texto;
            }
        }

        void Comando(string verbo, string resto)
        {
            switch (verbo)
            {
                case "screen":
                    MostrarTela();
                    return;
                case "wait":
                    Esperar(resto);
                    return;
                case "answer":
                    Responder(resto);
                    break;
                case "push":
                    Push(resto);
                    break;
                case "quit":
                    Sair();
                    return;
                case "type":
                case "tap":
                case "hold":
                case "toggle":
                case "pull":
                case "back":
                case "swipe":
                    if (verbo != "type")
                        Ritmo();
                    if (Bloqueio() is string motivo)
                    {
                        Escrever("FALHOU: " + motivo);
                        return;
                    }
                    var resultado = Laco.Executar(() => Gesto(verbo, resto));
                    if (resultado != null)
                        Escrever(resultado);
                    break;
                default:
                    Escrever($"FALHOU: comando desconhecido \"{verbo}\" (screen, type, tap, hold, toggle, pull, back, swipe, answer, push, wait, quit)");
                    return;
            }
            Assentar();
        }

        string Bloqueio()
        {
            var dialogo = Aparelho.Topo;
            if (dialogo != null)
                return "há um diálogo aberto: " + dialogo;
            if (Aparelho.Carregando != null)
                return "a tela está coberta pelo carregando: " + Aparelho.Carregando;
            return null;
        }

        /// <summary>Uma pessoa não toca duas vezes em menos de um segundo, nem logo que a tela muda: espera o ritmo desde o último gesto ou a última troca de tela.</summary>
        void Ritmo()
        {
            // Example: with RitmoMs at 1100, the last screen change at 5000 ms and the clock at
            // 5400 ms, the gesture sleeps 700 ms; "type" never calls this wait.
            var falta = Math.Max(ultimoGesto, Interlocked.Read(ref ultimaTroca)) + RitmoMs - relogio.ElapsedMilliseconds;
            if (falta > 0)
                Thread.Sleep((int)falta);
            ultimoGesto = relogio.ElapsedMilliseconds;
        }

        string Gesto(string verbo, string resto)
        {
            var folha = Folha();
            switch (verbo)
            {
                case "type":
                    return Digitar(folha, resto);
                case "tap":
                    var alvo = Tela.AcharComEscopo(folha, resto);
                    return alvo == null ? $"FALHOU: nada na tela mostra \"{resto}\"" : Tocar(alvo, resto);
                case "hold":
                    var card = Tela.Ancestrais(Tela.AcharComEscopo(folha, resto)).OfType<MultiGestureView>().FirstOrDefault();
                    if (card == null)
                        return $"FALHOU: nenhum card na tela mostra \"{resto}\"";
                    card.SendLongPressed();
                    return null;
                case "toggle":
                    return Alternar(folha, resto);
                case "pull":
                    return Puxar(folha);
                case "back":
                    return Voltar();
                case "swipe":
                    return Deslizar(folha, resto);
            }
            return null;
        }

        string Digitar(Page folha, string resto)
        {
            var palavras = resto.Split(' ');
            for (int k = palavras.Length; k >= 1; k--)
            {
                var nome = string.Join(" ", palavras.Take(k));
                var campo = Tela.AcharCampo(folha, nome);
                if (campo == null)
                    continue;
                var texto = string.Join(" ", palavras.Skip(k));
                if (!campo.IsEnabled)
                    return $"FALHOU: o campo \"{nome}\" está desabilitado";
                switch (campo)
                {
                    // The text is set in one step, so TextChanged fires once with the whole value
                    // and Completed is never raised, unlike keyboard typing, which changes the
                    // text key by key.
                    case Entry en: en.Text = texto; break;
                    case SearchBar sb: sb.Text = texto; break;
                    case Editor ed: ed.Text = texto; break;
                    // TimeSpan.Parse needs text such as 14:30; any other text throws, and Executar
                    // reports the exception as an error line.
                    case TimePicker tp: tp.Time = TimeSpan.Parse(texto); break;
                }
                return null;
            }
            return $"FALHOU: nenhum campo na tela se chama \"{resto.Split(' ')[0]}\"";
        }

        string Tocar(Element alvo, string texto)
        {
            foreach (var e in Tela.Ancestrais(alvo))
            {
                switch (e)
                {
                    case ToolbarItem item:
                        ((IMenuItemController)item).Activate();
                        return null;
                    case Button botao:
                        if (!botao.IsEnabled)
                            return $"FALHOU: o botão \"{botao.Text}\" está desabilitado";
                        var controle = (IButtonController)botao;
                        controle.SendPressed();
                        controle.SendReleased();
                        controle.SendClicked();
                        return null;
                    case MultiGestureView card:
                        card.SendTapped();
                        return null;
                    case View v when Tela.Tocavel(v):
                        foreach (var toque in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            toque.SendTapped(v);
                        return null;
                    case Cell celula when celula.Parent is ListView lista:
                        if (!lista.IsEnabled)
                            return "FALHOU: a lista está desabilitada";
                        lista.NotifyRowTapped(lista.TemplatedItems.IndexOf(celula), celula);
                        return null;
                    case Cell celula:
                        typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(celula, null);
                        return null;
                }
            }
            return $"nada acontece: \"{texto}\" não responde ao toque";
        }

        string Alternar(Page folha, string texto)
        {
            var ancora = Tela.AcharComEscopo(folha, texto);
            if (ancora == null)
                return $"FALHOU: nada na tela mostra \"{texto}\"";
            foreach (var e in Tela.Ancestrais(ancora))
            {
                if (e is Page || e is ListView || e is TableView)
                    break;
                var chave = Tela.Descendentes(e).OfType<Xamarin.Forms.Switch>().FirstOrDefault();
                if (chave != null)
                {
                    if (!chave.IsEnabled)
                        return "FALHOU: a chave está desabilitada";
                    chave.IsToggled = !chave.IsToggled;
                    return null;
                }
                if (e is Cell)
                    break;
            }
            return $"FALHOU: nenhuma chave na linha de \"{texto}\"";
        }

        string Puxar(Page folha)
        {
            var elementos = Tela.Descendentes(folha).ToList();
            var layout = elementos.OfType<PullToRefreshLayout>().FirstOrDefault(p => p.IsPullToRefreshEnabled);
            if (layout != null)
            {
                layout.Puxar();
                return null;
            }
            var lista = elementos.OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
            if (lista == null)
                return "FALHOU: nada nesta tela se atualiza ao puxar";
            ((IListViewController)lista).SendRefreshing();
            return null;
        }

        string Voltar()
        {
            var modal = App.NavigationProxy.ModalStack.LastOrDefault();
            var raiz = modal ?? App.MainPage;
            if (raiz.SendBackButtonPressed())
                return null;
            if (modal != null)
            {
                App.NavigationProxy.PopModalAsync();
                return null;
            }
            // On Android, backing out of the app pauses the activity and sends OnSleep to the App.
            // Here only this line is written and the App keeps running.
            return "[app em segundo plano] (a tela inicial não tem para onde voltar)";
        }

        string Deslizar(Page folha, string resto)
        {
            if (!(folha.Parent is CarouselPage carrossel))
                return "FALHOU: esta tela não desliza";
            var i = carrossel.Children.IndexOf((ContentPage)folha) + (resto == "back" ? -1 : 1);
            if (i < 0 || i >= carrossel.Children.Count)
                return "FALHOU: não há mais páginas para esse lado";
            carrossel.CurrentPage = carrossel.Children[i];
            return null;
        }

        void Responder(string texto)
        {
            var abertos = Aparelho.Abertos.Reverse().ToList();
            if (abertos.Count == 0)
            {
                Escrever("FALHOU: não há diálogo aberto");
                return;
            }
            // Exact button names are tried on every open dialog, topmost first, before any
            // substring match. So "Sim" picks a button named "Sim" even when a dialog above it has
            // "Sim, sempre".
            foreach (var comparar in new Func<string, bool>[] {
                b => string.Equals(b, texto, StringComparison.OrdinalIgnoreCase),
                b => b.Contains(texto, StringComparison.OrdinalIgnoreCase) })
                foreach (var dialogo in abertos)
                {
                    var botao = dialogo.Botoes.FirstOrDefault(comparar);
                    if (botao != null)
                    {
                        Laco.Executar(() => dialogo.Responder(botao));
                        return;
                    }
                }
            Escrever($"FALHOU: nenhum diálogo aberto tem o botão \"{texto}\": {abertos[0]}");
        }

        void Push(string json)
        {
            var dados = JsonNode.Parse(json).AsObject();
            var notificacao = new Notification { Id = dados["id"]?.ToString(), Body = dados["texto"]?.ToString() };
            var aberta = dados["opened"] is JsonValue v && v.TryGetValue(out bool b) && b;
            foreach (var par in dados.Where(p => p.Key != "id" && p.Key != "texto" && p.Key != "opened"))
                notificacao.Data[par.Key] = par.Value is JsonValue valor && valor.TryGetValue(out string s) ? s : par.Value?.ToJsonString();
            Escrever("[notificação] " + notificacao.Body + (aberta ? " (tocada)" : ""));
            if (!Laco.Executar(() => OneSignal.Current.Deliver(notificacao, aberta)))
                Escrever("[notificação] não entregue ao app: ele não está inscrito");
        }

        void Esperar(string texto)
        {
            bool Mostra(string linha) => linha.Contains(texto, StringComparison.OrdinalIgnoreCase);
            var limite = Stopwatch.StartNew();
            List<string> linhas;
            do
            {
                linhas = LerTela();
                var carregando = linhas.FirstOrDefault(l => l.StartsWith("[carregando]"));
                // The text counts only when no loading line is shown or that line itself contains
                // the text. The screen is polled every 100 ms for up to EsperaSegundos.
                if (linhas.Any(Mostra) && (carregando == null || Mostra(carregando)))
                {
                    Assentar();
                    LerTela().ForEach(Escrever);
                    return;
                }
                Thread.Sleep(100);
            }
            while (limite.Elapsed.TotalSeconds < EsperaSegundos);
            var coberto = linhas.Any(Mostra) ? " sem o carregando por cima" : "";
            Escrever($"FALHOU: \"{texto}\" não apareceu{coberto} em {EsperaSegundos} s");
            linhas.ForEach(Escrever);
        }

        public void Sair()
        {
            var salvar = Laco.Executar(() =>
            {
                App.SendSleep();
                return App.SavePropertiesAsync();
            });
            salvar.Wait(5000);
            Laco.Assentar(50, 2000);
            Escrever("[app fechado]");
        }
    }
}
