/*
 * Contract for opening Bluetooth settings and reading adapter status.
 */
using Plugin.BluetoothLE;

namespace ZaldaNex.com.Bluetooth
{
    public interface IBluetoothUtils
    {
        void OpenSettings();
        AdapterStatus Status { get; }
    }
}
