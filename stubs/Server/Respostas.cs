// Stand-in do servidor (back-end) do ZendeVik, que não se pode ter aqui: as respostas aos pedidos
// que o app manda pelo WebSocket, calculadas a cada pedido a partir de dados.json.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZendeVik.Servidor;

// Os números de um nível, com os nomes que o app lê (SituacaoResponse, ExtratificarResponseItem).
public class Indicadores : Dictionary<string, int>
{
    public static readonly string[] Nomes =
    {
        "AtendimentoReal", "Atendimentos", "EmAtendimento", "EsperaReal", "GuichesAtendendo", "GuichesLogados",
        "GuichesCadastrados", "GuichesSuspensos", "MaxCongelamento", "SenhasAtendidas", "SenhasCanceladas",
        "TotalSenhasCongeladas", "SenhasDescongeladas", "SenhasNaFila", "Tmc", "Tma", "Tme", "Tmpe",
        "SenhasFinalizadas", "SenhasNaoAtendidas", "ClientesAtendidos", "TmaReal", "TmaEfetivo", "TmeEfetivo"
    };

    static readonly string[] Maximos = { "AtendimentoReal", "EsperaReal", "MaxCongelamento" };

    // Cada média é ponderada pela contagem de que ela é a média.
    static readonly Dictionary<string, string> Pesos = new()
    {
        ["Tma"] = "Atendimentos", ["TmaEfetivo"] = "ClientesAtendidos", ["TmaReal"] = "EmAtendimento",
        ["Tme"] = "SenhasAtendidas", ["Tmc"] = "TotalSenhasCongeladas", ["Tmpe"] = "SenhasFinalizadas",
        ["TmeEfetivo"] = "SenhasNaFila"
    };

    public Indicadores()
    {
        foreach (var nome in Nomes) this[nome] = 0;
    }

    public static string? Nome(string? chave) =>
        Nomes.FirstOrDefault(n => n.Equals(chave, StringComparison.OrdinalIgnoreCase));

    public static Indicadores Agregar(IEnumerable<Indicadores> partes)
    {
        var lista = partes.ToList();
        var total = new Indicadores();
        foreach (var nome in Nomes)
        {
            if (Maximos.Contains(nome))
                total[nome] = lista.Select(p => p[nome]).DefaultIfEmpty().Max();
            else if (Pesos.TryGetValue(nome, out var peso))
            {
                long somaPesos = lista.Sum(p => (long)p[peso]);
                total[nome] = somaPesos == 0 ? 0 : (int)Math.Round(lista.Sum(p => (double)p[nome] * p[peso]) / somaPesos);
            }
            else
                total[nome] = lista.Sum(p => p[nome]);
        }
        return total;
    }
}

public static class Respostas
{
    static readonly JsonSerializerOptions Saida = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // Devolve o texto da resposta, ou null para o que não é um pedido (vazio, não JSON, sem correlationId).
    public static string? Responder(Dados dados, Usuario usuario, string texto)
    {
        JsonObject? pedido;
        try { pedido = JsonNode.Parse(texto) as JsonObject; }
        catch (JsonException) { return null; }
        var correlationId = pedido == null ? null : Texto(pedido, "correlationId");
        if (pedido == null || correlationId == null) return null;

        var tipo = Texto(pedido, "tipo");
        object? resposta = tipo switch
        {
            "acesso" => Acesso(dados, usuario),
            "situacao" => Situacao(dados, usuario, pedido),
            "extratificar" => Extratificar(dados, usuario, pedido),
            "atendente" => AtendentePedido(dados, usuario, pedido),
            "listagemSenha" => ListagemSenha(dados, usuario, pedido),
            _ => null
        };
        if (resposta == null)
            return JsonSerializer.Serialize(new { correlationId, response = (object?)null, erro = $"tipo desconhecido: {tipo}" }, Saida);
        return JsonSerializer.Serialize(new { correlationId, response = resposta }, Saida);
    }

    static string? Texto(JsonObject pedido, string nome) => pedido[nome] is JsonValue valor ? valor.ToString() : null;

    static int? Inteiro(JsonObject pedido, string nome) => int.TryParse(Texto(pedido, nome), out var i) ? i : null;

    static Nivel? Alvo(Dados dados, Usuario usuario, string? tipo, int? id, int? idUnidade)
    {
        var nivel = dados.Buscar(tipo, id, idUnidade);
        return nivel != null && dados.Permitido(usuario, nivel) ? nivel : null;
    }

    static object Acesso(Dados dados, Usuario usuario) => new
    {
        usuario.Id,
        usuario.Nome,
        Permissoes = dados.Topos(usuario).SelectMany(t => t.EsteEAbaixo()).Distinct()
            .Select(n => new { tipo = n.Tipo, id = n.Id, nome = n.Nome, id_pai = n.Pai?.Id }),
        dados.Labels,
        dados.LabelsIndicadores,
        usuario.Perfis
    };

    static object Situacao(Dados dados, Usuario usuario, JsonObject pedido)
    {
        var nivel = Alvo(dados, usuario, Texto(pedido, "nivel"), Inteiro(pedido, "idPesquisa"), Inteiro(pedido, "idUnidade"));
        return nivel == null ? new Indicadores() : Item(nivel);
    }

    static object Extratificar(Dados dados, Usuario usuario, JsonObject pedido)
    {
        var nivel = Alvo(dados, usuario, Texto(pedido, "nivelAtual"), Inteiro(pedido, "idPesquisa"), Inteiro(pedido, "idUnidade"));
        var tipo = Texto(pedido, "nivelExtratificacao");
        var itens = nivel == null ? Enumerable.Empty<Dictionary<string, object?>>()
            : tipo == "atendente" ? nivel.Secoes().SelectMany(s => s.Atendentes).Select(ItemAtendente)
            : nivel.EsteEAbaixo().Where(n => n != nivel && n.Tipo == tipo).Select(Item);
        if (Indicadores.Nome(Texto(pedido, "indicador")) is string indicador)
            itens = itens.OrderByDescending(i => (int)i[indicador]!);
        return new { Lista = itens.ToList() };
    }

    static object AtendentePedido(Dados dados, Usuario usuario, JsonObject pedido)
    {
        var id = Inteiro(pedido, "idPesquisa");
        var atendente = dados.Topos(usuario).SelectMany(t => t.Secoes()).SelectMany(s => s.Atendentes)
            .FirstOrDefault(a => a.Id == id);
        return new { Lista = atendente == null ? new List<object>() : new List<object> { Ficha(atendente) } };
    }

    static object ListagemSenha(Dados dados, Usuario usuario, JsonObject pedido)
    {
        // Quem só tem uma seção vê as senhas dela: a permissão se confere em cada seção.
        var unidade = dados.Buscar("unidade", Inteiro(pedido, "id_unidade"), null);
        var idSecao = Inteiro(pedido, "id_secao") ?? 0;
        var senhas = unidade == null ? [] : unidade.Filhos
            .Where(s => s.Tipo == "secao" && (idSecao == 0 || s.Id == idSecao) && dados.Permitido(usuario, s))
            .SelectMany(s => s.Senhas.Select(senha => new
            {
                nome_secao = s.Nome,
                nome_unidade = unidade.Nome,
                numero_senha = senha.Numero,
                tempo_espera_real = senha.Espera()
            }))
            .OrderByDescending(x => x.tempo_espera_real)
            .ToList();
        return new { Lista = senhas };
    }

    // Os números de um nível vêm das seções abaixo dele; os de uma seção, dos seus atendentes,
    // do que dados.json guarda do dia e das senhas que esperam agora.
    static Indicadores Calcular(Nivel nivel)
    {
        if (nivel.Tipo != "secao") return Indicadores.Agregar(nivel.Secoes().Select(Calcular));

        var total = Indicadores.Agregar(nivel.Atendentes.Select(DoAtendente));
        foreach (var (chave, valor) in nivel.Indicadores)
            if (Indicadores.Nome(chave) is string nome) total[nome] = valor;
        var esperas = nivel.Senhas.Select(s => s.Espera()).ToList();
        total["SenhasNaFila"] = esperas.Count;
        total["EsperaReal"] = esperas.DefaultIfEmpty().Max();
        total["TmeEfetivo"] = esperas.Count == 0 ? 0 : (int)Math.Round(esperas.Average());
        return total;
    }

    static Indicadores DoAtendente(Atendente a)
    {
        var numeros = new Indicadores
        {
            ["Atendimentos"] = a.Atendimentos,
            ["ClientesAtendidos"] = a.ClientesAtendidos,
            ["Tma"] = Dividir(a.TempoAtendimento, a.Atendimentos),
            ["TmaEfetivo"] = Dividir(a.TempoAtendimento, a.ClientesAtendidos),
            ["GuichesLogados"] = a.Logado ? 1 : 0,
            ["GuichesSuspensos"] = a.Estado == "suspenso" ? 1 : 0
        };
        if (a.Atendendo)
        {
            numeros["EmAtendimento"] = numeros["GuichesAtendendo"] = 1;
            numeros["AtendimentoReal"] = numeros["TmaReal"] = a.AtendendoHaSegundos + Relogio.SegundosAgora();
        }
        return numeros;
    }

    static int Dividir(int total, int quantidade) => quantidade == 0 ? 0 : (int)Math.Round((double)total / quantidade);

    static Dictionary<string, object?> Item(Nivel nivel)
    {
        var item = new Dictionary<string, object?>
        {
            ["Id"] = nivel.Id,
            ["Nome"] = nivel.Nome,
            ["Telefone"] = nivel.Telefone,
            ["NomeResponsavel"] = nivel.NomeResponsavel
        };
        foreach (var (nome, valor) in Calcular(nivel)) item[nome] = valor;
        return item;
    }

    // O app lê Id e Nome das linhas de atendente, e IdAtendente e NomeAtendente de outros lugares.
    static Dictionary<string, object?> ItemAtendente(Atendente a)
    {
        var item = new Dictionary<string, object?>
        {
            ["Id"] = a.Id,
            ["Nome"] = a.Nome,
            ["IdAtendente"] = a.Id,
            ["NomeAtendente"] = a.Nome,
            ["Telefone"] = a.Telefone,
            ["NomeResponsavel"] = a.Nome,
            ["TempoAtendimento"] = a.TempoAtendimento
        };
        foreach (var (nome, valor) in DoAtendente(a)) item[nome] = valor;
        return item;
    }

    static object Ficha(Atendente a)
    {
        var av = a.Avaliacao ?? new Avaliacao();
        int nota = 4 * av.Otimo + 3 * av.Bom + 2 * av.Regular + av.Ruim;
        int notaMaxima = 4 * (av.Otimo + av.Bom + av.Regular + av.Ruim);
        return new
        {
            IdAtendente = a.Id,
            NomeAtendente = a.Nome,
            a.Telefone,
            a.Atendimentos,
            a.Congelamentos,
            HorarioPrimeiroLogin = Relogio.Momento(a.LoginHaMinutos).ToString("HH:mm"),
            PrimeiroLogin = Relogio.SegundosDesde(a.LoginHaMinutos),
            UltimoLogout = a.LogoutHaMinutos is int m ? (int)Relogio.Momento(m).TimeOfDay.TotalSeconds : 0,
            a.TempoAtendimento,
            a.TempoSuspensao,
            a.TotalSuspensao,
            Tma = Dividir(a.TempoAtendimento, a.Atendimentos),
            NivelAvaliacao = Dividir(100 * nota, notaMaxima),
            Nota = nota,
            NotaMaxima = notaMaxima,
            TotalOtimo = av.Otimo,
            TotalBom = av.Bom,
            TotalRegular = av.Regular,
            TotalRuim = av.Ruim
        };
    }
}
