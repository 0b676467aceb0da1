/*
 * Wifi command 36 carrying a password string, decoded with Utils.GetString and encoded with
 * Utils.GetBytes. Both directions turn a null or empty value into an empty string.
 */
using ZaldaNex.com.utils;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraSTA_Password : BaseCommand
    {
        public const ushort COMANDO = 36;

        public string Password { get; set; }

        public EscrituraSTA_Password()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            try
            {
                // Mensaje is assigned before decoding, so the raw bytes are kept even if
                // Utils.GetString throws. Such an exception is reported through Crashes.TrackError
                // instead of propagating.
                Mensaje = bytes;
                Password = Utils.GetString(bytes);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            if (string.IsNullOrEmpty(Password))
            {
                Password = "";
            }
        }

        public override byte[] ProsesarWriteMensaje()
        {
            if (string.IsNullOrEmpty(Password))
            {
                Password = "";
            }

            byte[] bytesR = null;
            bytesR = Utils.GetBytes(Password);
            // Ensures a non-null array is returned even when Utils.GetBytes yields null.
            if (bytesR == null)
                bytesR = new byte[0];
            return bytesR;
        }
    }
}
