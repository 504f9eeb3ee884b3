/*
 * Carries a bindable Command and CommandParameter for a release gesture, in the same shape as
 * PressedGestureRecognizer, so XAML can attach it to a view's gesture recognizers.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ZendeVik.Util
{
    public class ReleasedGestureRecognizer : Element, IGestureRecognizer
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(ReleasedGestureRecognizer), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// No binding mode is given, so the parameter uses the default one-way mode rather than the
        /// pressed recognizer's two-way mode.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(ReleasedGestureRecognizer));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
