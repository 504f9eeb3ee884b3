// Stand-in do pacote MultiGestureViewPlugin, que o registro não serve: só os membros que o app chama.
// Uma view com Content que avisa toque e toque longo; quem os detecta é o renderizador do aparelho
// (stubs/Phone), que chama SendTapped e SendLongPressed.
using System;
using Xamarin.Forms;

namespace MultiGestureViewPlugin
{
    public class MultiGestureView : ContentView
    {
        public event EventHandler Tapped;
        public event EventHandler LongPressed;

        public void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);

        public void SendLongPressed() => LongPressed?.Invoke(this, EventArgs.Empty);
    }
}
