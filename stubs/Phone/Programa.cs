// Stand-in do telefone e da plataforma (renderizador) do Xamarin.Forms, que não se têm aqui:
// o programa lê os comandos do usuário na entrada padrão, uma linha cada, e escreve o que o
// aparelho mostra. Fim da entrada é o mesmo que quit.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Phone
{
    public static class Programa
    {
        static int Numero(string variavel, int padrao) =>
            int.TryParse(Environment.GetEnvironmentVariable(variavel), out var n) ? n : padrao;

        public static int Main(string[] args)
        {
            Console.InputEncoding = Encoding.UTF8;
            ThreadPool.SetMinThreads(Math.Max(64, Environment.ProcessorCount), Math.Max(64, Environment.ProcessorCount));
            var saida = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            var pasta = Environment.GetEnvironmentVariable("ZENDEVIK_ARMAZENAMENTO");
            if (string.IsNullOrWhiteSpace(pasta))
                pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zendevik");

            var celular = new Celular(pasta, saida)
            {
                EsperaSegundos = Numero("ZENDEVIK_ESPERA", 10),
                RitmoMs = Numero("ZENDEVIK_RITMO", 1100),
                OciosoMs = Numero("ZENDEVIK_OCIOSO", 250),
            };
            AppDomain.CurrentDomain.UnhandledException += (s, e) => celular.Escrever("[erro fatal] " + e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                e.SetObserved();
                Console.Error.WriteLine("[erro numa tarefa] " + e.Exception.GetBaseException().Message);
            };

            // On an Android device the app's console output goes to the system log; here each
            // complete line is passed to celular.Escrever, marked as coming from the app,
            // alongside what the screen shows.
            Console.SetOut(new ConsoleDoApp(celular.Escrever));
            celular.Escrever("[telefone] armazenamento em " + celular.Pasta);
            try
            {
                celular.Ligar(() => new ZendeVik.App());
            }
            catch (Exception e)
            {
                celular.Escrever("[erro] o app não abriu: " + e);
                return 1;
            }
            celular.LerTela().ForEach(celular.Escrever);

            string linha;
            while ((linha = Console.In.ReadLine()) != null)
            {
                if (linha.Trim().Length == 0)
                    continue;
                if (linha.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                    break;
                celular.Executar(linha);
            }
            if (linha != null)
                celular.Escrever("> quit");
            celular.Sair();
            saida.Flush();
            Environment.Exit(0);
            return 0;
        }
    }

    /// <summary>O que o app escreve no console (o log do aparelho) aparece marcado, linha a linha.</summary>
    class ConsoleDoApp : TextWriter
    {
        readonly Action<string> escrever;
        readonly StringBuilder linha = new StringBuilder();

        public ConsoleDoApp(Action<string> escrever) => this.escrever = escrever;

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char c)
        {
            lock (linha)
            {
                if (c != '\n')
                {
                    linha.Append(c);
                    return;
                }
                escrever("[console do app] " + linha.ToString().TrimEnd('\r'));
                linha.Clear();
            }
        }
    }
}
