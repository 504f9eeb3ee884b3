/*
 * Defines the shapes that Newtonsoft.Json fills from an access response: Acesso wraps a
 * correlation id and an AcessoResponse, which carries the user's permissions, a list of profiles
 * and two label sets. Each AcessoPerfil combines per-level filter flags, per-level selected items
 * and a set of indicator flags. Labels and LabelsIndicadores keep each received text in a private
 * field and substitute a fixed Portuguese default whenever that text is null or empty, so a reader
 * of their properties does not get a blank label. Apart from those getters, no class here runs any
 * logic.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace ZendeVik.Model
{

    /// <summary>
    /// One profile from AcessoResponse.Perfis. Properties without a JsonProperty attribute, such as
    /// Id, Nome, Status and Cor, bind through Newtonsoft's default name matching, which ignores
    /// case, so a key "nome" fills Nome. Keys missing from the JSON leave Id at 0 and the reference
    /// properties at null.
    /// </summary>
    public class AcessoPerfil
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Per-level on/off flags; this type has no Secao flag, while Selecionados below does keep
        /// a Secao list.
        /// </summary>
        public AcessoFiltro Filtro { get; set; }
        public AcessoParametros Parametros { get; set; }
        /// <summary>
        /// These nested objects stay null when the profile JSON lacks them, so code reading Filtro,
        /// Parametros or Selecionados has to handle null.
        /// </summary>
        public AcessoSelecionados Selecionados { get; set; }
        /// <summary>
        /// Status and Cor are free strings; nothing in this class limits their values.
        /// </summary>
        public string Status { get; set; }
        public string Cor { get; set; }
    }

    /// <summary>
    /// One chosen item pairing its own Id with an IdUnidade; both are plain ints, so either reads 0
    /// when the JSON omits it.
    /// </summary>
    public class AcessoSelecionado
    {
        public int Id { get; set; }
        public int IdUnidade { get; set; }
    }

    /// <summary>
    /// Selected items grouped by level, one list per level from Pais down to Secao. A list the JSON
    /// leaves out is null rather than empty, and duplicate entries are kept as received, since List
    /// does not remove them.
    /// </summary>
    public class AcessoSelecionados
    {
        public List<AcessoSelecionado> Pais { get; set; }
        public List<AcessoSelecionado> Regiao { get; set; }
        public List<AcessoSelecionado> Estado { get; set; }
        public List<AcessoSelecionado> Regional { get; set; }
        public List<AcessoSelecionado> Cidade { get; set; }
        public List<AcessoSelecionado> Unidade { get; set; }
        public List<AcessoSelecionado> Secao { get; set; }
    }

    /// <summary>
    /// Top-level envelope: CorrelationId sits beside the payload held in Response.
    /// </summary>
    public class Acesso
    {
        public string CorrelationId { get; set; }
        /// <summary>
        /// Null when the envelope has no response object.
        /// </summary>
        public AcessoResponse Response { get; set; }
    }

    /// <summary>
    /// A bool defaults to false, so any level missing from the JSON reads as switched off.
    /// </summary>
    public class AcessoFiltro
    {
        public bool Pais { get; set; }
        public bool Regiao { get; set; }
        public bool Estado { get; set; }
        public bool Regional { get; set; }
        public bool Cidade { get; set; }
        public bool Unidade { get; set; }
    }

    /// <summary>
    /// Indicator switches for a profile. Most of the JSON keys here also appear on
    /// LabelsIndicadores, which holds display text under those keys. Any key missing from the JSON
    /// leaves its flag false.
    /// </summary>
    public class AcessoParametros
    {
        [JsonProperty("atendimento_real")]
        public bool AtendimentoReal { get; set; }

        [JsonProperty("atendimentos")]
        public bool Atendimentos { get; set; }

        [JsonProperty("em_atendimento")]
        public bool EmAtendimento { get; set; }

        [JsonProperty("espera_real")]
        public bool EsperaReal { get; set; }

        [JsonProperty("guiches_logado")]
        public bool GuichesLogado { get; set; }

        [JsonProperty("guiches_susp")]
        public bool GuichesSusp { get; set; }

        [JsonProperty("senhas_atendidas")]
        public bool SenhasAtendidas { get; set; }

        [JsonProperty("senhas_canceladas")]
        public bool SenhasCanceladas { get; set; }

        [JsonProperty("senhas_congeladas")]
        public bool SenhasCongeladas { get; set; }

        [JsonProperty("senhas_descong")]
        public bool SenhasDescong { get; set; }

        [JsonProperty("senhas_em_at")]
        public bool SenhasEmAt { get; set; }

        [JsonProperty("senhas_fila")]
        public bool SenhasFila { get; set; }

        [JsonProperty("senhas_finalizadas")]
        public bool SenhasFinalizadas { get; set; }

        [JsonProperty("senhas_nao_atendidas")]
        public bool SenhasNaoAtendidas { get; set; }

        /// <summary>
        /// Several property names here differ from their keys: MaxCong reads "t_max_cong", Tmc
        /// reads "t_med_cong" and Tme reads "t_med_espera", so trace a value by its key rather than
        /// by its property name.
        /// </summary>
        [JsonProperty("t_max_cong")]
        public bool MaxCong { get; set; }

        [JsonProperty("tma")]
        public bool Tma { get; set; }

        [JsonProperty("t_med_cong")]
        public bool Tmc { get; set; }

        [JsonProperty("t_med_espera")]
        public bool Tme { get; set; }

        [JsonProperty("tmp")]
        public bool Tmp { get; set; }

        /// <summary>
        /// From here the keys are camelCase instead of snake_case; each attribute spells the key as
        /// the payload uses it.
        /// </summary>
        [JsonProperty("clientesAtendidos")]
        public bool ClientesAtendidos { get; set; }

        [JsonProperty("tmaReal")]
        public bool TmaReal { get; set; }

        [JsonProperty("tmaEfetivo")]
        public bool TmaEfetivo { get; set; }

        [JsonProperty("tmeEfetivo")]
        public bool TmeEfetivo { get; set; }
    }

    /// <summary>
    /// A permission entry carrying the same four identifying values that the Nivel constructor
    /// takes: Tipo, Id, Nome and a parent id.
    /// </summary>
    public class AcessoPermissao
    {
        public string Tipo { get; set; }
        public int Id { get; set; }
        public string Nome { get; set; }

        /// <summary>
        /// Nullable, so an entry with no parent, where the key is missing or null, reads null
        /// instead of 0.
        /// </summary>
        [JsonProperty("id_pai")]
        public int? IdPai { get; set; }
        /// <summary>
        /// Also nullable; null means the JSON gave no Nivel value for this entry.
        /// </summary>
        public int? Nivel { get; set; }
    }

    /// <summary>
    /// Payload of Acesso. Permissoes, Perfis, Labels and LabelsIndicadores are null when their keys
    /// are absent, and the label defaults only apply once a label object exists.
    /// </summary>
    public class AcessoResponse
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public List<AcessoPermissao> Permissoes { get; set; }
        public Labels Labels { get; set; }
        public LabelsIndicadores LabelsIndicadores { get; set; }
        public List<AcessoPerfil> Perfis { get; set; }
    }

    /// <summary>
    /// Display names for the hierarchy levels, singular and plural, read from keys prefixed
    /// "nivelacesso.". Each getter returns the received text, or the Portuguese default when that
    /// text is null or empty. Example: for "nivelacesso.pais": "" the setter stores "", and Pais
    /// then returns "País"; for "nivelacesso.pais": "Country" it returns "Country".
    /// </summary>
    public class Labels
    {
        [JsonProperty("nivelacesso.empresa")]
        public string Empresa
        {
            get
            {
                // IsNullOrEmpty lets a whitespace-only label through unchanged, so " " is returned
                // as it is and is not replaced by "Empresa".
                return string.IsNullOrEmpty(empresa) ? "Empresa" : empresa;
            }
            set
            {
                // The setter stores the raw value, null included; the default is applied only on
                // read, so serializing this object back writes the defaults where nulls were
                // stored.
                this.empresa = value;
            }
        }

        [JsonProperty("nivelacesso.empresas")]
        public string Empresas
        {
            get
            {
                return string.IsNullOrEmpty(empresas) ? "Empresas" : empresas;
            }
            set
            {
                this.empresas = value;
            }
        }

        [JsonProperty("nivelacesso.pais")]
        public string Pais
        {
            get
            {
                // Several defaults contain accented characters, such as "País" and "Regiões", so
                // the source file's encoding must keep them intact.
                return string.IsNullOrEmpty(pais) ? "País" : pais;
            }
            set
            {
                this.pais = value;
            }
        }

        [JsonProperty("nivelacesso.paises")]
        public string Paises
        {
            get
            {
                return string.IsNullOrEmpty(paises) ? "Países" : paises;
            }
            set
            {
                this.paises = value;
            }
        }

        [JsonProperty("nivelacesso.regiao")]
        public string Regiao
        {
            get
            {
                return string.IsNullOrEmpty(regiao) ? "Região" : regiao;
            }
            set
            {
                this.regiao = value;
            }
        }

        [JsonProperty("nivelacesso.regioes")]
        public string Regioes
        {
            get
            {
                return string.IsNullOrEmpty(regioes) ? "Regiões" : regioes;
            }
            set
            {
                this.regioes = value;
            }
        }

        [JsonProperty("nivelacesso.estado")]
        public string Estado
        {
            get
            {
                return string.IsNullOrEmpty(estado) ? "Estado" : estado;
            }
            set
            {
                this.estado = value;
            }
        }

        [JsonProperty("nivelacesso.estados")]
        public string Estados
        {
            get
            {
                return string.IsNullOrEmpty(estados) ? "Estados" : estados;
            }
            set
            {
                this.estados = value;
            }
        }

        [JsonProperty("nivelacesso.regional")]
        public string Regional
        {
            get
            {
                return string.IsNullOrEmpty(regional) ? "Regional" : regional;
            }
            set
            {
                this.regional = value;
            }
        }

        [JsonProperty("nivelacesso.regionais")]
        public string Regionais
        {
            get
            {
                return string.IsNullOrEmpty(regionais) ? "Regionais" : regionais;
            }
            set
            {
                this.regionais = value;
            }
        }

        [JsonProperty("nivelacesso.cidade")]
        public string Cidade
        {
            get
            {
                return string.IsNullOrEmpty(cidade) ? "Cidade" : cidade;
            }
            set
            {
                this.cidade = value;
            }
        }

        [JsonProperty("nivelacesso.cidades")]
        public string Cidades
        {
            get
            {
                return string.IsNullOrEmpty(cidades) ? "Cidades" : cidades;
            }
            set
            {
                this.cidades = value;
            }
        }

        [JsonProperty("nivelacesso.unidade")]
        public string Unidade
        {
            get
            {
                return string.IsNullOrEmpty(unidade) ? "Unidade" : unidade;
            }
            set
            {
                this.unidade = value;
            }
        }

        [JsonProperty("nivelacesso.unidades")]
        public string Unidades
        {
            get
            {
                return string.IsNullOrEmpty(unidades) ? "Unidades" : unidades;
            }
            set
            {
                this.unidades = value;
            }
        }

        /// <summary>
        /// Backing fields holding exactly what the JSON or a caller set; read them only through the
        /// properties to get the defaults.
        /// </summary>
        private string empresa;
        private string empresas;
        private string pais;
        private string paises;
        private string regiao;
        private string regioes;
        private string estado;
        private string estados;
        private string regional;
        private string regionais;
        private string cidade;
        private string cidades;
        private string unidade;
        private string unidades;
    }

    /// <summary>
    /// Display text for the indicators, following the same fallback rule as Labels: null or empty
    /// gives the built-in default. Each default is fixed inside its getter, so changing the text
    /// shown when the server sends nothing means editing that getter.
    /// </summary>
    public class LabelsIndicadores
    {
        [JsonProperty("atendimento_real")]
        public string AtendimentoReal
        {
            get
            {
                return string.IsNullOrEmpty(atendimentoReal) ? "Atendimento Real" : atendimentoReal;
            }
            set
            {
                this.atendimentoReal = value;
            }
        }

        [JsonProperty("atendimentos")]
        public string Atendimentos
        {
            get
            {
                return string.IsNullOrEmpty(atendimentos) ? "Atendimentos" : atendimentos;
            }
            set
            {
                this.atendimentos = value;
            }
        }

        [JsonProperty("clientesAtendidos")]
        public string ClientesAtendidos
        {
            get
            {
                return string.IsNullOrEmpty(clientesAtendidos) ? "Clientes Atendidos" : clientesAtendidos;
            }
            set
            {
                this.clientesAtendidos = value;
            }
        }

        [JsonProperty("em_atendimento")]
        public string EmAtendimento
        {
            get
            {
                return string.IsNullOrEmpty(emAtendimento) ? "Em Atendimento" : emAtendimento;
            }
            set
            {
                this.emAtendimento = value;
            }
        }

        [JsonProperty("espera_real")]
        public string EsperaReal
        {
            get
            {
                // The default here is "Tempo Espera Real" and not a copy of the property name, so
                // the defaults cannot be derived mechanically from the names.
                return string.IsNullOrEmpty(esperaReal) ? "Tempo Espera Real" : esperaReal;
            }
            set
            {
                this.esperaReal = value;
            }
        }

        [JsonProperty("guiches_logados")]
        public string GuichesLogados
        {
            get
            {
                return string.IsNullOrEmpty(guichesLogados) ? "Guichês Logados" : guichesLogados;
            }
            set
            {
                this.guichesLogados = value;
            }
        }

        [JsonProperty("guiches_susp")]
        public string GuichesSusp
        {
            get
            {
                return string.IsNullOrEmpty(guichesSusp) ? "Guichês Suspensos" : guichesSusp;
            }
            set
            {
                this.guichesSusp = value;
            }
        }

        [JsonProperty("senhas_atendidas")]
        public string SenhasAtendidas
        {
            get
            {
                return string.IsNullOrEmpty(senhasAtendidas) ? "Senhas Atendidas" : senhasAtendidas;
            }
            set
            {
                this.senhasAtendidas = value;
            }
        }

        [JsonProperty("senhas_canceladas")]
        public string SenhasCanceladas
        {
            get
            {
                return string.IsNullOrEmpty(senhasCanceladas) ? "Senhas Canceladas" : senhasCanceladas;
            }
            set
            {
                this.senhasCanceladas = value;
            }
        }

        [JsonProperty("senhas_congeladas")]
        public string SenhasCongeladas
        {
            get
            {
                return string.IsNullOrEmpty(senhasCongeladas) ? "Senhas Congeladas" : senhasCongeladas;
            }
            set
            {
                this.senhasCongeladas = value;
            }
        }

        [JsonProperty("senhas_descong")]
        public string SenhasDescongeladas
        {
            get
            {
                // Property SenhasDescongeladas binds the shorter key "senhas_descong", and its
                // default is the abbreviated "Total de Descong.".
                return string.IsNullOrEmpty(senhasDescongeladas) ? "Total de Descong." : senhasDescongeladas;
            }
            set
            {
                this.senhasDescongeladas = value;
            }
        }

        [JsonProperty("senhas_em_at")]
        public string SenhasEmAt
        {
            get
            {
                return string.IsNullOrEmpty(senhasEmAt) ? "Senhas em Atendimento" : senhasEmAt;
            }
            set
            {
                this.senhasEmAt = value;
            }
        }

        [JsonProperty("senhas_fila")]
        public string SenhasFila
        {
            get
            {
                return string.IsNullOrEmpty(senhasFila) ? "Senhas na Fila" : senhasFila;
            }
            set
            {
                this.senhasFila = value;
            }
        }

        [JsonProperty("senhas_finalizadas")]
        public string SenhasFinalizadas
        {
            get
            {
                return string.IsNullOrEmpty(senhasFinalizadas) ? "Senhas Finalizadas" : senhasFinalizadas;
            }
            set
            {
                this.senhasFinalizadas = value;
            }
        }

        [JsonProperty("senhas_nao_atendidas")]
        public string SenhasNaoAtendidas
        {
            get
            {
                return string.IsNullOrEmpty(senhasNaoAtendidas) ? "Senhas Não Atendidas" : senhasNaoAtendidas;
            }
            set
            {
                this.senhasNaoAtendidas = value;
            }
        }

        [JsonProperty("t_max_cong")]
        public string TMaxCong
        {
            get
            {
                return string.IsNullOrEmpty(tMaxCong) ? "Maior Tempo Cong." : tMaxCong;
            }
            set
            {
                this.tMaxCong = value;
            }
        }

        [JsonProperty("t_med_cong")]
        public string TMedCong
        {
            get
            {
                return string.IsNullOrEmpty(tMedCong) ? "Tempo Médio Cong." : tMedCong;
            }
            set
            {
                this.tMedCong = value;
            }
        }

        [JsonProperty("t_med_espera")]
        public string TMedEspera
        {
            get
            {
                return string.IsNullOrEmpty(tMedEspera) ? "Tempo Médio Espera" : tMedEspera;
            }
            set
            {
                this.tMedEspera = value;
            }
        }

        [JsonProperty("tma")]
        public string Tma
        {
            get
            {
                // Tma, TmaEfetivo and TmaReal each keep a distinct key and a distinct default, so
                // setting one leaves the other two untouched.
                return string.IsNullOrEmpty(tma) ? "Tempo Médio Atend." : tma;
            }
            set
            {
                this.tma = value;
            }
        }

        [JsonProperty("tmaEfetivo")]
        public string TmaEfetivo
        {
            get
            {
                return string.IsNullOrEmpty(tmaEfetivo) ? "Tempo Médio Atend. Efetivo" : tmaEfetivo;
            }
            set
            {
                this.tmaEfetivo = value;
            }
        }

        [JsonProperty("tmaReal")]
        public string TmaReal
        {
            get
            {
                return string.IsNullOrEmpty(tmaReal) ? "Tempo Médio Atend. Real" : tmaReal;
            }
            set
            {
                this.tmaReal = value;
            }
        }

        [JsonProperty("tmeEfetivo")]
        public string TmeEfetivo
        {
            get
            {
                return string.IsNullOrEmpty(tmeEfetivo) ? "Tempo Médio Espera Efetivo" : tmeEfetivo;
            }
            set
            {
                this.tmeEfetivo = value;
            }
        }

        [JsonProperty("tmp")]
        public string Tmp
        {
            get
            {
                return string.IsNullOrEmpty(tmp) ? "Tempo Médio Perm" : tmp;
            }
            set
            {
                this.tmp = value;
            }
        }

        /// <summary>
        /// Backing fields, one per property above, each left null until its setter runs.
        /// </summary>
        private string atendimentoReal;
        private string atendimentos;
        private string clientesAtendidos;
        private string emAtendimento;
        private string esperaReal;
        private string guichesLogados;
        private string guichesSusp;
        private string senhasAtendidas;
        private string senhasCanceladas;
        private string senhasCongeladas;
        private string senhasDescongeladas;
        private string senhasEmAt;
        private string senhasFila;
        private string senhasFinalizadas;
        private string senhasNaoAtendidas;
        private string tMaxCong;
        private string tMedCong;
        private string tMedEspera;
        private string tma;
        private string tmaEfetivo;
        private string tmaReal;
        private string tmeEfetivo;
        private string tmp;
    }
}
