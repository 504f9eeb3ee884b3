// Stand-in do servidor (back-end) do ZendeVik, que não se pode ter aqui: o pedido de token por
// HTTP e o WebSocket que responde, pelo correlationId, aos pedidos do app (veja LEIAME.md).
//   dotnet Server.dll --urls http://127.0.0.1:5080 [--dados caminho/dados.json]
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZendeVik.Servidor;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var caminho = Path.GetFullPath(builder.Configuration["dados"] ?? Path.Combine(AppContext.BaseDirectory, "dados.json"));
Dados dadosServidor;
try
{
    dadosServidor = Dados.Ler(caminho);
}
catch (Exception e) when (e is IOException or JsonException or InvalidDataException or UnauthorizedAccessException)
{
    Console.Error.WriteLine($"Não foi possível ler {caminho}: {e.Message}");
    return 1;
}
Relogio.Inicio = DateTime.Now;

var tokens = new ConcurrentDictionary<string, string>();
var app = builder.Build();
app.UseWebSockets();

app.MapPost("/api/requiretoken", async (HttpContext contexto) =>
{
    var corpo = await new StreamReader(contexto.Request.Body, Encoding.UTF8).ReadToEndAsync();
    string? login = null, senha = null;
    try
    {
        var pedido = JsonNode.Parse(corpo) as JsonObject;
        login = (pedido?["usuario"] as JsonValue)?.ToString();
        senha = (pedido?["senha"] as JsonValue)?.ToString();
    }
    catch (JsonException) { }

    var usuario = dadosServidor.BuscarUsuario(login);
    if (usuario == null || senha == null || usuario.Senha != senha) return Results.Unauthorized();

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
    tokens[token] = usuario.Login;
    return Results.Json(new Dictionary<string, string> { ["access-token"] = token });
});

app.Map("/connect/{token}", async (HttpContext contexto, string token) =>
{
    if (!tokens.TryGetValue(token, out var login))
    {
        contexto.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    if (!contexto.WebSockets.IsWebSocketRequest)
    {
        contexto.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }

    using var socket = await contexto.WebSockets.AcceptWebSocketAsync();
    var buffer = new byte[8192];
    using var mensagem = new MemoryStream();
    try
    {
        while (socket.State == WebSocketState.Open)
        {
            var recebido = await socket.ReceiveAsync(buffer, contexto.RequestAborted);
            if (recebido.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                break;
            }
            mensagem.Write(buffer, 0, recebido.Count);
            if (!recebido.EndOfMessage) continue;

            var texto = Encoding.UTF8.GetString(mensagem.GetBuffer(), 0, (int)mensagem.Length);
            mensagem.SetLength(0);
            if (recebido.MessageType != WebSocketMessageType.Text) continue;

            var usuario = dadosServidor.BuscarUsuario(login);
            var resposta = usuario == null ? null : Respostas.Responder(dadosServidor, usuario, texto);
            if (resposta != null)
                await socket.SendAsync(Encoding.UTF8.GetBytes(resposta), WebSocketMessageType.Text, true, contexto.RequestAborted);
        }
    }
    catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
});

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"Servidor ZendeVik em {string.Join(" ", app.Urls)}"));
app.Run();
return 0;
