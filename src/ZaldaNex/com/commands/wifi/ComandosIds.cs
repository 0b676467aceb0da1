namespace ZaldaNex.com.commands.wifi
{
    /// <summary>
    /// Wi-Fi command codes seen while pairing. SOCKET, ESCRITURANOMBREPRODUCTO and
    /// LECTURANOMBREPRODUCTO are not in the source: their values clash with no command class, so
    /// WifiMessageManager never returns them.
    /// </summary>
    public static class ComandosIds
    {
        public const ushort SOCKET = 0;
        public const ushort PING = PlacaOnline.COMANDO;
        public const ushort ESCRITURAWIFI_SSID = EscrituraSTA_SSID.COMANDO;
        public const ushort ESCRITURAWIFI_PASSWORD = EscrituraSTA_Password.COMANDO;
        public const ushort ESCRITURAURL_1 = EscrituraURL_1.COMANDO;
        public const ushort ESCRITURAURL_2 = EscrituraURL_2.COMANDO;
        public const ushort ESCRITURANUMEROSERIE = EscrituraNumeroSerie.COMANDO;
        public const ushort ESCRITURANOMBREPRODUCTO = 42;
        public const ushort LECTURANOMBREPRODUCTO = 74;
    }
}
