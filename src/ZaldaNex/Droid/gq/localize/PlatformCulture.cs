namespace ZaldaNex.gq.localize
{
    /// <summary>
    /// A platform locale tag split into its parts; "en-ES" or "en_ES" has LanguageCode "en".
    /// </summary>
    public class PlatformCulture
    {
        public string LanguageCode { get; private set; }

        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }
    }
}
