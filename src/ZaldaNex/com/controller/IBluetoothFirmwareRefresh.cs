namespace ZaldaNex.com.controller
{
    /// <summary>
    /// Implementations do the waiting themselves; the call takes no delay or callback.
    /// </summary>
    public interface IBluetoothFirmwareRefresh
    {

        /*esta interface hay que implementarla y la invoca principalmente el android para esperar un tiempo y despues actualizar
         * los datos de las caracteristicas*/
        void RefreshData();
    }
}
