/*
 * Lists the access profiles from Utilidades.Perfis, marking the one whose Id matches the current
 * Utilidades.Perfil as Green and "Ativo" and every other as Red and "Inativo"; with no profile
 * list, the collection is empty.
 */
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using ZendeVik.Model;
using ZendeVik.Service;
using ZendeVik.Util;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    class TrocarPerfilViewModel : ViewModelBase
    {
        public ObservableCollection<AcessoPerfil> Perfis { get; set; }

        public TrocarPerfilViewModel(Page page) : base(page)
        {
            if (Utilidades.Perfis != null)
            {
                Perfis = new ObservableCollection<AcessoPerfil>(Utilidades.Perfis);

                foreach (var perfil in Perfis)
                {
                    // When there is no current profile, every entry is marked inactive.
                    if (Utilidades.Perfil != null && perfil.Id == Utilidades.Perfil.Id)
                    {
                        perfil.Cor = "Green";
                        perfil.Status = "Ativo";
                    }
                    else
                    {
                        perfil.Cor = "Red";
                        perfil.Status = "Inativo";
                    }
                }
            }
            else
            {
                Perfis = new ObservableCollection<AcessoPerfil>();
            }
        }
    }
}
