/*
 * Represents a node in a level tree: each Nivel has a Tipo, an optional Id and parent id, a child
 * list and an optional Pai reference. Titulo delegates to Utilidades.DescricaoNivel, and
 * NomeComPai adds a parent name to section nodes.
 */
using System.Collections.Generic;
using ZendeVik.Enum;
using ZendeVik.Util;
using Xamarin.Forms;

namespace ZendeVik.Model
{
    public class Nivel
    {
        public string Tipo { get; set; }
        public int? Id { get; set; }
        public string Nome { get; set; }
        public int? IdPai { get; set; }
        public List<Nivel> Filhos { get; set; }
        public Nivel Pai { get; set; }
        public bool IsLiberadoExclusaoFiltro { get; set; }
        public int? IdPaiAnterior { get; set; }
        public string NomePaiAnterior { get; set; }

        public string Titulo {
            get {
                return Utilidades.DescricaoNivel(this.Tipo);
            }
        }

        public string NomeComPai {
            get {
                // Only Secao nodes get a suffix, and NomePaiAnterior wins over Pai. Example: Nome
                // "Caixa" with NomePaiAnterior "Centro" gives "Caixa (Centro)"; with neither set,
                // the code falls through to plain Nome.
                if (this.Tipo != null && this.Tipo == NivelEnum.Secao) {
                    if (this.NomePaiAnterior != null) {
                        return $"{this.Nome} ({ this.NomePaiAnterior })";
                    }
                    else if (this.Pai != null) {
                        return $"{this.Nome} ({ this.Pai.Nome })";
                    }
                }

                return this.Nome;
            } 
        }
        
        public Nivel(string Tipo, int? Id, string Nome, int? IdPai)
        {
            this.Tipo = Tipo;
            this.Id = Id;
            this.Nome = Nome;
            this.IdPai = IdPai;

            // Filhos starts empty so children can be added at once; Pai is left null.
            this.Filhos = new List<Nivel>();
        }
    }
}
