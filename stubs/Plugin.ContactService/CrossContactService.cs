// Stand-in do pacote Plugin.ContactService, que o registro não serve: só os membros que o app chama.
// A agenda é a do aparelho; o stand-in do telefone (stubs/Phone) põe a sua em Current.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.ContactService.Shared;

namespace Plugin.ContactService.Shared
{
    public class Contact
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public interface IContactService
    {
        Task<IList<Contact>> GetContactListAsync();
    }
}

namespace Plugin.ContactService
{
    public static class CrossContactService
    {
        public static IContactService Current { get; set; }
    }
}
