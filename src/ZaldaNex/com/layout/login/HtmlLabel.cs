/*
 * Extends Label with a bindable string property named Html, defaulting to null and binding two-way
 * by default; the property only stores its value.
 */
using Xamarin.Forms;

namespace ZaldaNex.com.layout.login
{
    public class HtmlLabel : Label
    {
        public static readonly BindableProperty HtmlProperty =
            BindableProperty.Create("Html", typeof(string), typeof(HtmlLabel), null, BindingMode.TwoWay);

        public string Html
        {
            get { return (string)GetValue(HtmlProperty); }
            set { SetValue(HtmlProperty, value); }
        }
    }
}
