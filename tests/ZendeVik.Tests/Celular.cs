using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ZendeVik.Tests
{
    /// <summary>
    /// Sobe uma vez o stand-in do servidor numa porta livre de 127.0.0.1, parado quando os testes
    /// terminam; cada sessão é um telefone com armazenamento próprio, guiado pelos mesmos comandos
    /// que uma pessoa digita.
    /// </summary>
    public sealed class Servidor
    {
        static readonly Lazy<Servidor> instancia = new Lazy<Servidor>(() => new Servidor());
        public static Servidor Instancia => instancia.Value;

        public static readonly string Raiz = AcharRaiz();
        static readonly string Configuracao = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        readonly Process processo;
        public int Porta { get; }

        Servidor()
        {
            Porta = Celular.PortaLivre();
            processo = Process.Start(new ProcessStartInfo("dotnet", $"{Dll("Server")} --urls http://127.0.0.1:{Porta}") { RedirectStandardOutput = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => processo.Kill();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Porta)) return; }
                catch (SocketException) { Thread.Sleep(200); }
            }
            throw new InvalidOperationException("o servidor não subiu");
        }

        public static string Dll(string projeto) => Path.Combine(Raiz, "stubs", projeto, "bin", Configuracao, "net10.0", projeto + ".dll");

        static string AcharRaiz()
        {
            var pasta = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(pasta.FullName, "ZendeVik.slnx")))
                pasta = pasta.Parent;
            return pasta.FullName;
        }

    }

    public class Celular
    {
        /// <summary>A pasta do aparelho: propriedades, configurações e banco do app.</summary>
        public readonly string Armazenamento = Directory.CreateTempSubdirectory("zendevik").FullName;

        /// <summary>A porta em que o app procura o servidor; null deixa os endereços do código.</summary>
        public int? Porta { get; set; }

        public Celular(bool comServidor = true) => Porta = comServidor ? Servidor.Instancia.Porta : null;

        /// <summary>Uma porta de 127.0.0.1 onde ninguém escuta.</summary>
        public static int PortaLivre()
        {
            var escuta = new TcpListener(IPAddress.Loopback, 0);
            escuta.Start();
            var porta = ((IPEndPoint)escuta.LocalEndpoint).Port;
            escuta.Stop();
            return porta;
        }

        /// <summary>Inicia o app, digita os comandos, fecha o app e devolve tudo o que o telefone mostrou.</summary>
        public string Rodar(params string[] comandos)
        {
            var inicio = new ProcessStartInfo("dotnet", Servidor.Dll("Phone")) { RedirectStandardInput = true, RedirectStandardOutput = true };
            inicio.Environment["ZENDEVIK_ARMAZENAMENTO"] = Armazenamento;
            if (Porta != null)
            {
                inicio.Environment["ZENDEVIK_API"] = $"http://127.0.0.1:{Porta}/api/";
                inicio.Environment["ZENDEVIK_WS"] = $"ws://127.0.0.1:{Porta}/connect/";
            }
            using var telefone = Process.Start(inicio);
            telefone.StandardInput.WriteLine(string.Join("\n", comandos.Append("quit")));
            telefone.StandardInput.Close();
            var saida = telefone.StandardOutput.ReadToEndAsync();
            Assert.True(telefone.WaitForExit(120000), "o telefone não fechou");
            return saida.Result;
        }

        /// <summary>Os comandos do primeiro login do usuário do README, passando a apresentação, até a Home da raiz.</summary>
        public static readonly string[] Login = { "type Usuário gestor", "type Senha zendevik", "tap ENTRAR", "wait Pular", "tap Pular", "wait Senhas na Fila" };

        /// <summary>Os comandos do Login seguidos dos dados.</summary>
        public static string[] DepoisDoLogin(params string[] comandos) => Login.Concat(comandos).ToArray();
    }
}
