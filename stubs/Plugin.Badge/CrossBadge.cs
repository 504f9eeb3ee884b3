// Stand-in do pacote Plugin.Badge, que o registro não serve: só o membro que o app chama.
// O contador fica no ícone do aparelho; o stand-in do telefone (stubs/Phone) põe o seu em Current.
namespace Plugin.Badge
{
    public interface IBadge
    {
        void SetBadge(int quantidade);
    }

    public static class CrossBadge
    {
        public static IBadge Current { get; set; }
    }
}
