// Stand-in do telefone e da plataforma (renderizador) do Xamarin.Forms, que não se têm aqui:
// o que o aparelho mostra e guarda para os plug-ins: diálogos, avisos, o sinal de carregando, o
// contador do ícone, o discador, a agenda e o pedido de permissão.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Badge;
using Plugin.ContactService.Shared;
using Plugin.Messaging;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>Um diálogo aberto na tela, à espera de que o usuário toque num dos seus botões.</summary>
    public class Dialogo
    {
        public string Tipo;
        public string Titulo;
        public string Mensagem;
        public List<string> Botoes;
        public Action<string> Responder;

        public override string ToString()
        {
            var texto = string.Join(": ", new[] { Titulo, Mensagem }.Where(t => !string.IsNullOrEmpty(t)));
            return $"[{Tipo}] {texto} ({string.Join(" / ", Botoes)})".Replace("]  (", "] (");
        }
    }

    public class Aparelho : IUserDialogs, IBadge, IPhoneCallTask, IContactService, IPermissions
    {
        readonly List<Dialogo> abertos = new List<Dialogo>();
        readonly Action<string> escrever;
        readonly string arquivoPermissoes;
        readonly string arquivoAgenda;

        public string Carregando { get; private set; }
        public int? Badge { get; private set; }

        public Aparelho(Action<string> escrever, string pasta, string agenda)
        {
            this.escrever = escrever;
            arquivoPermissoes = Path.Combine(pasta, "permissoes.txt");
            arquivoAgenda = agenda;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (pagina, a) =>
                Abrir("alerta", a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => a.SetResult(b == a.Accept && a.Accept != null)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (pagina, a) =>
                Abrir("opções", a.Title, null, a.Buttons.Append(a.Destruction).Append(a.Cancel), b => a.SetResult(b)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (pagina, a) =>
                Abrir("entrada", a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => a.SetResult(b == a.Accept ? a.InitialValue ?? "" : null)));
        }

        public IReadOnlyList<Dialogo> Abertos
        {
            get { lock (abertos) return abertos.ToList(); }
        }

        public Dialogo Topo
        {
            get { lock (abertos) return abertos.LastOrDefault(); }
        }

        public Dialogo Abrir(string tipo, string titulo, string mensagem, IEnumerable<string> botoes, Action<string> responder)
        {
            var dialogo = new Dialogo { Tipo = tipo, Titulo = titulo, Mensagem = mensagem, Botoes = botoes.Where(b => !string.IsNullOrEmpty(b)).ToList() };
            dialogo.Responder = b =>
            {
                lock (abertos) abertos.Remove(dialogo);
                responder(b);
            };
            lock (abertos) abertos.Add(dialogo);
            escrever(dialogo.ToString());
            return dialogo;
        }

        public void Alert(AlertConfig config) =>
            Abrir("alerta", config.Title, config.Message, new[] { config.OkText ?? "OK" }, b => { });

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var ok = config.OkText ?? "OK";
            Abrir("pergunta", config.Title, config.Message, new[] { ok, config.CancelText ?? "Cancelar" }, b => tcs.TrySetResult(b == ok));
            return tcs.Task;
        }

        public void Toast(string mensagem) => escrever("[aviso] " + mensagem);

        /// <summary>
        /// Only a ShowLoading made while nothing is loading writes a line. Later calls just replace
        /// the title and HideLoading clears it silently, where the library shows and hides a
        /// spinner on screen.
        /// </summary>
        public void ShowLoading(string titulo)
        {
            if (Carregando == null)
                escrever("[carregando] " + titulo);
            Carregando = titulo ?? "";
        }

        public void HideLoading() => Carregando = null;

        public void SetBadge(int quantidade)
        {
            Badge = quantidade;
            escrever("[ícone] " + quantidade);
        }

        public void MakePhoneCall(string numero) => escrever("Ligando para " + numero);

        public Task<IList<Contact>> GetContactListAsync()
        {
            // Contacts come from a text file with one "name;number" per line, skipping lines that
            // start with # and ignoring text after a second semicolon. The plugin reads the device
            // address book instead.
            IList<Contact> contatos = File.Exists(arquivoAgenda)
                ? File.ReadAllLines(arquivoAgenda)
                    .Where(l => l.Contains(';') && !l.TrimStart().StartsWith("#"))
                    .Select(l => l.Split(';'))
                    .Select(p => new Contact { Name = p[0].Trim(), Number = p[1].Trim() })
                    .ToList()
                : new List<Contact>();
            return Task.FromResult(contatos);
        }

        Dictionary<string, string> Permissoes() => File.Exists(arquivoPermissoes)
            ? File.ReadAllLines(arquivoPermissoes).Select(l => l.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        PermissionStatus Status(Permission permissao) =>
            Permissoes().TryGetValue(permissao.ToString(), out var s) && Enum.TryParse(s, out PermissionStatus status) ? status : PermissionStatus.Unknown;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permissao) => Task.FromResult(Status(permissao));

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permissao) =>
            Task.FromResult(Status(permissao) == PermissionStatus.Denied);

        /// <summary>
        /// In this stub, each permission not yet granted gets its own Permitir/Negar dialog, asked
        /// again even after an earlier denial, and the answer is saved to permissoes.txt. On iOS
        /// the system asks only once and afterwards reports Denied without a prompt.
        /// </summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissoes)
        {
            var resultado = new Dictionary<Permission, PermissionStatus>();
            foreach (var permissao in permissoes)
            {
                var status = Status(permissao);
                if (status != PermissionStatus.Granted)
                {
                    var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Abrir("permissão", null, $"Permitir que ZendeVik acesse {NomePermissao(permissao)}?", new[] { "Permitir", "Negar" }, b => tcs.TrySetResult(b == "Permitir"));
                    status = await tcs.Task ? PermissionStatus.Granted : PermissionStatus.Denied;
                    var todas = Permissoes();
                    todas[permissao.ToString()] = status.ToString();
                    File.WriteAllLines(arquivoPermissoes, todas.Select(p => p.Key + "=" + p.Value));
                }
                resultado[permissao] = status;
            }
            return resultado;
        }

        static string NomePermissao(Permission permissao) => permissao == Permission.Contacts ? "seus contatos" : permissao.ToString();
    }
}
