// Stand-in do pacote Com.OneSignal, que o registro não serve: só os membros que o app chama.
// Guarda a inscrição e as tags; o stand-in do telefone (stubs/Phone) entrega por Deliver as
// notificações que chegam, e elas só passam aos tratadores do app enquanto ele está inscrito.
using System;
using System.Collections.Generic;

namespace Com.OneSignal
{
    public class Notification
    {
        public string Id { get; set; }
        public string Body { get; set; }
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        bool inscrito, iniciado;
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        public event Action<Notification> NotificationReceived;
        public event Action<Notification> NotificationOpened;

        public void SetSubscription(bool inscrito) => this.inscrito = inscrito;

        public OneSignal StartInit(string appId)
        {
            iniciado = false;
            return this;
        }

        public void EndInit() => iniciado = true;

        public void SendTag(string chave, string valor) => tags[chave] = valor;

        /// <summary>Chamado pelo aparelho quando chega uma notificação; diz se foi entregue.</summary>
        public bool Deliver(Notification notificacao, bool aberta)
        {
            if (!inscrito || !iniciado)
                return false;
            (aberta ? NotificationOpened : NotificationReceived)?.Invoke(notificacao);
            return true;
        }
    }
}
