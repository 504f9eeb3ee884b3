/*
 * Extends WebView with a bindable string Uri property, kept in the BindableProperty store so XAML
 * can bind or style it like a built-in property.
 */
using System;
using Xamarin.Forms;

namespace ZendeVik.Util
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView));

        public string Uri
        {
            get
            {
                return (string)GetValue(UriProperty);
            }
            set
            {
                SetValue(UriProperty, value);
            }
        }
    }
}
