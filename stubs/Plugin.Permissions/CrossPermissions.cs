// Stand-in do pacote Plugin.Permissions, que o registro não serve: só os membros que o app chama.
// O pedido de permissão é do aparelho; o stand-in do telefone (stubs/Phone) põe o seu em Current.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Contacts }

    public enum PermissionStatus { Unknown, Denied, Granted }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permissao);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permissao);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissoes);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; }
    }
}
