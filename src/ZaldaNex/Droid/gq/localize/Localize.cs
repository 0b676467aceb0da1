using System;
using System.Globalization;
using System.Threading;
using Android.Locations;
using ZaldaNex.com.Geoposition;
using Android.App;
using Android.Content;
using ZaldaNex.gq.localize;
using Java.Util;

namespace ZaldaNex.Droid.gq.localize
{
    /// <summary>
    /// Android side of ILocalize: turns the phone's Java locale into a .NET CultureInfo, trying the
    /// full tag, then the language part, then "en".
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// Sets both the formatting culture and the resource-lookup culture, on the calling thread
        /// only; other threads keep their own.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            string netLanguage = "en";

            var androidLocale = Java.Util.Locale.Default; // is wrongly cached, e.g. if you change the phone's language

            // Java writes locales as "ms_MY" while .NET wants "ms-MY", so the underscore is
            // swapped before mapping; "ms_MY" then becomes "ms".
            netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
            System.Globalization.CultureInfo ci = null;
            try
            {
                ci = new System.Globalization.CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException e1)
            {
                // Android locale not valid .NET culture (eg. "en-ES" : English in Spain) 
                // fallback to the language part, in this case "en"
                try
                {
                    var fallback = ToDotnetFallbackLanguage(new ZaldaNex.gq.localize.PlatformCulture(netLanguage)); // get the language part of "en-ES"
                    System.Console.WriteLine(netLanguage + " failed, trying " + fallback + " (" + e1.Message + ")");
                    ci = new System.Globalization.CultureInfo(fallback);
                }
                catch (CultureNotFoundException e2)
                {
                    // Android language not valid .NET culture, falling back to English
                    System.Console.WriteLine(netLanguage + " couldn't be set, using 'en' (" + e2.Message + ")");
                    // Last resort, so this method never returns null for an unknown locale;
                    // exceptions other than CultureNotFoundException still propagate.
                    ci = new System.Globalization.CultureInfo("en");
                }
            }
            return ci;
        }

        /// <summary>
        /// Only the listed tags are rewritten; any other tag comes back unchanged and may still
        /// fail in the caller's constructor.
        /// </summary>
        string AndroidToDotnetLanguage(string androidLanguage)
        {
            System.Console.WriteLine("Android Language:" + androidLanguage);
            var netLanguage = androidLanguage;
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET 
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            System.Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }

        /// <summary>
        /// Reached only after the full tag failed; the result must be a name CultureInfo accepts,
        /// otherwise the caller drops to "en".
        /// </summary>
        private string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            System.Console.WriteLine(".NET Fallback Language:" + platCulture.LanguageCode);
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
            }
            System.Console.WriteLine(".NET Fallback Language/Locale:" + netLanguage + " (application-specific)");
            return netLanguage;
        }
    }

}
