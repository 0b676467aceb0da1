using System.Globalization;
using System.Resources;
using Xamarin.Forms;

namespace ZaldaNex.gq.localize
{
    /// <summary>
    /// Texts from Resources/AppResources.resx in the culture the platform's ILocalize reports.
    /// A key without a text comes back unchanged.
    /// </summary>
    public static class L10n
    {
        static readonly ResourceManager Recursos = new ResourceManager("ZaldaNex.Resources.AppResources", typeof(L10n).Assembly);

        static CultureInfo Cultura;

        /// <summary>
        /// Does nothing when no ILocalize is registered.
        /// </summary>
        public static void SetLocale()
        {
            ILocalize localize = DependencyService.Get<ILocalize>();
            if (localize != null)
            {
                Cultura = localize.GetCurrentCultureInfo();
                localize.SetLocale(Cultura);
            }
        }

        public static string Traslate(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            return Recursos.GetString(key, Cultura) ?? key;
        }
    }
}
