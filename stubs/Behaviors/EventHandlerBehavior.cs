// Stand-in do pacote Behaviors, que o registro não serve: só os membros que o app usa.
// EventHandlerBehavior liga-se ao evento de nome EventName da view e, a cada disparo, executa as
// InvokeCommandAction que contém, com o BindingContext da view.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Behaviors
{
    [ContentProperty(nameof(Actions))]
    public class EventHandlerBehavior : Behavior<View>
    {
        View associada;
        Delegate tratador;
        EventInfo evento;

        public string EventName { get; set; }
        public System.Collections.Generic.IList<InvokeCommandAction> Actions { get; } = new System.Collections.Generic.List<InvokeCommandAction>();

        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            associada = view;
            evento = view.GetType().GetRuntimeEvent(EventName);
            tratador = Delegate.CreateDelegate(evento.EventHandlerType, this, typeof(EventHandlerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(Disparou)));
            evento.AddEventHandler(view, tratador);
            view.BindingContextChanged += ContextoMudou;
            ContextoMudou(view, EventArgs.Empty);
        }

        protected override void OnDetachingFrom(View view)
        {
            evento.RemoveEventHandler(view, tratador);
            view.BindingContextChanged -= ContextoMudou;
            associada = null;
            base.OnDetachingFrom(view);
        }

        void ContextoMudou(object sender, EventArgs e)
        {
            BindingContext = associada.BindingContext;
            foreach (var acao in Actions)
                acao.BindingContext = associada.BindingContext;
        }

        void Disparou(object sender, EventArgs e)
        {
            // Each command is given the event's arguments as its parameter. In this stub there is
            // no CommandParameter or Converter, which the package's InvokeCommandAction uses, when
            // set, to pass another value instead.
            foreach (var acao in Actions)
                if (acao.Command != null && acao.Command.CanExecute(e))
                    acao.Command.Execute(e);
        }
    }

    public class InvokeCommandAction : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(InvokeCommandAction));

        public System.Windows.Input.ICommand Command
        {
            get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
