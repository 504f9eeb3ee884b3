/*
 * Carries a bindable Command and CommandParameter for a press gesture; as an Element implementing
 * IGestureRecognizer it can sit in a view's GestureRecognizers and take bindings from XAML.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ZendeVik.Util
{
    public class PressedGestureRecognizer : Element, IGestureRecognizer
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(PressedGestureRecognizer), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// The parameter binds two-way by default, so a binding with no mode set can also write
        /// back to its source.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(PressedGestureRecognizer), null, BindingMode.TwoWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
