// Stand-in for Mono.Android's Java.Util (Locale) and Org.Json (imported by the app, unused).
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly string name;

        private Locale(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The phone's language: the culture the phone program starts with (en_US when it has none), read once.
        /// </summary>
        public static Locale Default { get; } = new Locale(CultureInfo.CurrentUICulture.Name == "" ? "en_US" : CultureInfo.CurrentUICulture.Name.Replace('-', '_'));

        public override string ToString()
        {
            return name;
        }
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
    }
}
