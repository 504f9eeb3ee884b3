// Stand-in do telefone e da plataforma (renderizador) do Xamarin.Forms, que não se têm aqui:
// a thread principal com o seu laço, os temporizadores, as animações que terminam na hora, o
// tamanho da tela e os serviços que o Xamarin.Forms pede à plataforma.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>A thread principal: um laço que executa, em ordem, o que lhe postam.</summary>
    public class LacoPrincipal : SynchronizationContext
    {
        readonly BlockingCollection<Action> fila = new BlockingCollection<Action>();
        readonly Stopwatch relogio = Stopwatch.StartNew();
        readonly HashSet<Timer> temporizadores = new HashSet<Timer>();
        long ultimaAtividade;
        int ocupado;

        public Thread Thread { get; }
        public event Action<Exception> Erro;
        public event Action DepoisDeCada;

        public LacoPrincipal()
        {
            Thread = new Thread(Rodar) { IsBackground = true, Name = "principal" };
            Thread.Start();
        }

        public bool NaThread => Thread.CurrentThread == Thread;

        public void Postar(Action acao)
        {
            Interlocked.Exchange(ref ultimaAtividade, relogio.ElapsedMilliseconds);
            fila.Add(acao);
        }

        public override void Post(SendOrPostCallback d, object estado) => Postar(() => d(estado));

        public override void Send(SendOrPostCallback d, object estado) => Executar(() => { d(estado); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        public T Executar<T>(Func<T> funcao)
        {
            if (NaThread)
                return funcao();
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Postar(() =>
            {
                try { tcs.SetResult(funcao()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task.GetAwaiter().GetResult();
        }

        public void Executar(Action acao) => Executar(() => { acao(); return 0; });

        public void Temporizador(TimeSpan intervalo, Func<bool> funcao)
        {
            Timer timer = null;
            timer = new Timer(_ => Postar(() =>
            {
                if (funcao())
                    timer.Change(intervalo, Timeout.InfiniteTimeSpan);
                else
                    lock (temporizadores) { temporizadores.Remove(timer); timer.Dispose(); }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (temporizadores) temporizadores.Add(timer);
            timer.Change(intervalo, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Espera até o laço ficar ocioso por <paramref name="ociosoMs"/>, no máximo <paramref name="maximoMs"/>.</summary>
        public void Assentar(int ociosoMs, int maximoMs)
        {
            var espera = Stopwatch.StartNew();
            while (espera.ElapsedMilliseconds < maximoMs)
            {
                if (fila.Count == 0 && Volatile.Read(ref ocupado) == 0
                    && relogio.ElapsedMilliseconds - Interlocked.Read(ref ultimaAtividade) >= ociosoMs)
                    return;
                Thread.Sleep(10);
            }
        }

        void Rodar()
        {
            SetSynchronizationContext(this);
            foreach (var acao in fila.GetConsumingEnumerable())
            {
                Volatile.Write(ref ocupado, 1);
                try { acao(); }
                catch (Exception e) { Erro?.Invoke(e); }
                try { DepoisDeCada?.Invoke(); }
                catch (Exception e) { Erro?.Invoke(e); }
                Interlocked.Exchange(ref ultimaAtividade, relogio.ElapsedMilliseconds);
                Volatile.Write(ref ocupado, 0);
            }
        }
    }

    /// <summary>Relógio das animações: cada pulso avança um minuto, de modo que toda animação termina no primeiro.</summary>
    class TickerInstantaneo : Ticker
    {
        readonly LacoPrincipal laco;
        bool ligado;

        public TickerInstantaneo(LacoPrincipal laco) => this.laco = laco;

        protected override void EnableTimer()
        {
            if (ligado)
                return;
            ligado = true;
            laco.Postar(Pulsar);
        }

        protected override void DisableTimer() => ligado = false;

        void Pulsar()
        {
            if (!ligado)
                return;
            // Each pulse reports 60000 ms as the elapsed time, where a real ticker reports the
            // time that actually passed since the last frame, so every running animation reaches
            // its end value on the first pulse.
            SendSignals(60000);
            if (ligado)
                laco.Postar(Pulsar);
        }
    }

    class InfoAparelho : DeviceInfo
    {
        /// <summary>
        /// Fixed screen values, the same on every run, where a real device reports its own display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class ServicosPlataforma : IPlatformServices
    {
        readonly LacoPrincipal laco;
        readonly Action<string> escrever;

        public ServicosPlataforma(LacoPrincipal laco, Action<string> escrever)
        {
            this.laco = laco;
            this.escrever = escrever;
        }

        public bool IsInvokeRequired => !laco.NaThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is always Light, whatever theme the system is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action acao) => laco.Postar(acao);
        public Ticker CreateTicker() => new TickerInstantaneo(laco);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string entrada) => Hash(SHA256.HashData, entrada);
        public string GetMD5Hash(string entrada) => Hash(MD5.HashData, entrada);
        /// <summary>
        /// Every named color gives Color.Default, so no platform color is ever found by name.
        /// </summary>
        public Color GetNamedColor(string nome) => Color.Default;
        public void StartTimer(TimeSpan intervalo, Func<bool> callback) => laco.Temporizador(intervalo, callback);
        /// <summary>
        /// The URI is only written to the output, not opened; likewise a request to quit only
        /// writes a line and the app keeps running.
        /// </summary>
        public void OpenUriAction(Uri uri) => escrever("[abrir] " + uri);
        public void QuitApplication() => escrever("[app] pediu para fechar");
        /// <summary>
        /// Every view measures 100 by 20, whatever its content and the given width and height,
        /// where the renderer measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double largura, double altura) => new SizeRequest(new Size(100, 20));
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("armazenamento isolado");

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancelamento)
        {
            using var cliente = new HttpClient();
            var resposta = await cliente.GetAsync(uri, cancelamento);
            return resposta.IsSuccessStatusCode ? await resposta.Content.ReadAsStreamAsync(cancelamento) : null;
        }

        /// <summary>
        /// The size depends only on the NamedSize; the target type and usarPadrao are ignored.
        /// </summary>
        public double GetNamedSize(NamedSize tamanho, Type alvo, bool usarPadrao) => tamanho switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Caption => 12,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            NamedSize.Header => 22,
            _ => 14,
        };

        static string Hash(Func<byte[], byte[]> funcao, string entrada) =>
            string.Concat(funcao(Encoding.UTF8.GetBytes(entrada)).Select(b => b.ToString("x2")));
    }

    public class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties num arquivo JSON { chave: { tipo, valor } }, cada valor voltando com o seu tipo.</summary>
    public class PropriedadesEmArquivo : IDeserializer
    {
        public static string Arquivo;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> valores = new Dictionary<string, object>();
            if (File.Exists(Arquivo) && JsonNode.Parse(File.ReadAllText(Arquivo)) is JsonObject objeto)
                foreach (var par in objeto)
                    valores[par.Key] = Ler((string)par.Value["tipo"], (string)par.Value["valor"]);
            return Task.FromResult(valores);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> propriedades)
        {
            var objeto = new JsonObject();
            foreach (var par in propriedades.ToList())
                if (par.Value != null)
                    objeto[par.Key] = new JsonObject
                    {
                        ["tipo"] = par.Value.GetType().FullName,
                        ["valor"] = par.Value is DateTime data ? data.ToString("o") : Convert.ToString(par.Value, CultureInfo.InvariantCulture),
                    };
            var temporario = Arquivo + ".tmp";
            File.WriteAllText(temporario, objeto.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            File.Move(temporario, Arquivo, true);
            return Task.CompletedTask;
        }

        static object Ler(string tipo, string valor)
        {
            if (tipo == typeof(DateTime).FullName)
                return DateTime.Parse(valor, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            var t = Type.GetType(tipo);
            if (t == null || t == typeof(string) || !typeof(IConvertible).IsAssignableFrom(t))
                return valor;
            return t.IsEnum ? Enum.Parse(t, valor) : Convert.ChangeType(valor, t, CultureInfo.InvariantCulture);
        }
    }
}

namespace Phone
{
    /// <summary>A navegação da plataforma: a pilha de modais, que se esvazia quando o app troca a MainPage, como no Android.</summary>
    class NavegacaoDaPlataforma : INavigation
    {
        readonly List<Page> modais = new List<Page>();

        public IReadOnlyList<Page> ModalStack => modais.ToList();
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public void Limpar() => modais.Clear();

        public Task PushModalAsync(Page pagina) => PushModalAsync(pagina, true);

        public Task PushModalAsync(Page pagina, bool animado)
        {
            // Pushing and popping only change this list: the animado flag is ignored, nothing is
            // animated, and no page appearing or disappearing is signalled here.
            modais.Add(pagina);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animado)
        {
            var topo = modais.LastOrDefault();
            if (topo != null)
                modais.RemoveAt(modais.Count - 1);
            return Task.FromResult(topo);
        }

        static InvalidOperationException Global(string metodo) =>
            new InvalidOperationException($"{metodo} is not supported globally on Android, please use a NavigationPage.");

        public void InsertPageBefore(Page pagina, Page antes) => throw Global(nameof(InsertPageBefore));
        public void RemovePage(Page pagina) => throw Global(nameof(RemovePage));
        public Task<Page> PopAsync() => throw Global(nameof(PopAsync));
        public Task<Page> PopAsync(bool animado) => throw Global(nameof(PopAsync));
        public Task PopToRootAsync() => throw Global(nameof(PopToRootAsync));
        public Task PopToRootAsync(bool animado) => throw Global(nameof(PopToRootAsync));
        public Task PushAsync(Page pagina) => throw Global(nameof(PushAsync));
        public Task PushAsync(Page pagina, bool animado) => throw Global(nameof(PushAsync));
    }
}
