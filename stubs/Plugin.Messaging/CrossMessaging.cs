// Stand-in do pacote Plugin.Messaging, que o registro não serve: só os membros que o app chama.
// A ligação é feita pelo aparelho; o stand-in do telefone (stubs/Phone) põe o seu discador em Current.
namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        void MakePhoneCall(string numero);
    }

    public class Mensageria
    {
        public IPhoneCallTask PhoneDialer { get; set; }
    }

    public static class CrossMessaging
    {
        public static Mensageria Current { get; } = new Mensageria();
    }
}
