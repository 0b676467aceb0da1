namespace ZaldaNex.com.constantes
{
    public static class Constantes
    {
        /// <summary>
        /// One-letter record states: active, inactive, deleted.
        /// </summary>
        public const string ESTADO_ACTIVO = "A";
        public const string ESTADO_DESACTIVO = "D";
        public const string ESTADO_BORRADO = "B";

        //idioma que se le pasa ala api
        public const string LANG_ES = "es";
        public const string LANG_EN = "en";

        /// <summary>
        /// Connection and send states both use 0 and 1, so a byte alone does not tell which set it
        /// belongs to.
        /// </summary>
        public const byte CONEXION_ESTADO_DESCONECTADO = 0;
        public const byte CONEXION_ESTADO_CONECTADO = 1;
        public const byte SEND_COMMAND_ESTADO_NO_ENVIADO = 0;
        public const byte SEND_COMMAND_ESTADO_ENVIADO = 1;
        public const byte SEND_COMMAND_ESTADO_ENVIAR_PROXIMA_CONEXION = 2; //para los casos que se desea chequear en la siguiente conexion

        /// <summary>
        /// Product type codes: Bluetooth is 3, Wi-Fi is 2.
        /// </summary>
        public const byte PRODUCTO_BLUETOOTH = 3;
        public const byte PRODUCTO_WIFI = 2;



    }
}
