// Stand-in do pacote BadgeView, que o registro não serve: só os membros que o app usa.
// Um círculo com a cor BadgeColor e o texto Text no meio.
using Xamarin.Forms;

namespace BadgeView.Shared
{
    public class BadgeView : Frame
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BadgeView), "",
            propertyChanged: (b, antigo, novo) => ((BadgeView)b).texto.Text = (string)novo);

        public static readonly BindableProperty BadgeColorProperty = BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeView), Color.Default,
            propertyChanged: (b, antigo, novo) => ((BadgeView)b).BackgroundColor = (Color)novo);

        readonly Label texto = new Label { TextColor = Color.White, FontSize = 10, HorizontalTextAlignment = TextAlignment.Center };

        public BadgeView()
        {
            Padding = 2;
            CornerRadius = 9;
            HasShadow = false;
            Content = texto;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color BadgeColor
        {
            get => (Color)GetValue(BadgeColorProperty);
            set => SetValue(BadgeColorProperty, value);
        }
    }
}
