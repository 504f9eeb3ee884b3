// Stand-in do pacote Acr.UserDialogs, que o registro não serve: só os membros que o app chama.
// Mostrar um diálogo pede o aparelho; o stand-in do telefone (stubs/Phone) põe o seu em Instance.
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(AlertConfig config);
        void Toast(string mensagem);
        void ShowLoading(string titulo);
        void HideLoading();
        Task<bool> ConfirmAsync(ConfirmConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }
}
