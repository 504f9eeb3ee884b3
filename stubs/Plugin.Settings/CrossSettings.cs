// Stand-in do pacote Plugin.Settings, que o registro não serve: só os membros que o app chama.
// Guarda os valores num arquivo (configuracoes.txt na pasta de dados locais), de modo que
// sobrevivam a um novo início do app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static Configuracoes Current { get; } = new Configuracoes();
    }

    public class Configuracoes
    {
        static string Arquivo => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "configuracoes.txt");

        static Dictionary<string, string> Ler() => File.Exists(Arquivo)
            ? File.ReadAllLines(Arquivo).Select(l => l.Split('\t')).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
            : new Dictionary<string, string>();

        static void Gravar(Dictionary<string, string> valores) =>
            File.WriteAllLines(Arquivo, valores.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));

        public bool AddOrUpdateValue(string chave, string valor)
        {
            var valores = Ler();
            valores[chave] = valor;
            Gravar(valores);
            return true;
        }

        public string GetValueOrDefault(string chave, string padrao) =>
            Ler().TryGetValue(chave, out var valor) ? valor : padrao;

        public void Remove(string chave)
        {
            var valores = Ler();
            if (valores.Remove(chave))
                Gravar(valores);
        }
    }
}
