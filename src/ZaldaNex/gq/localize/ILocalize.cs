/*
 * Contract to get the current culture and to set a given CultureInfo as the locale.
 */
using System.Globalization;

namespace ZaldaNex.gq.localize
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
