/*
 * Android implementation that reads the Bluetooth adapter through the system BluetoothManager,
 * maps its state onto AdapterStatus, and opens the system Bluetooth settings screen.
 */
using Android.Bluetooth;
using Android.Content;
using ZaldaNex.com.Bluetooth;
using Plugin.BluetoothLE;

namespace ZaldaNex.Droid.Bluetooth
{
    public class BluetoothUtils : IBluetoothUtils
    {

        private readonly BluetoothManager manager;

        public BluetoothUtils()
        {
            // Fetched once; if the service is unavailable the cast yields null and Status reports
            // Unsupported.
            manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Context.BluetoothService);
        }

        public void OpenSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionBluetoothSettings);
            // NewTask lets the activity start from the application context, which has no task of
            // its own; with ClearTask any existing task for it is cleared first.
            intent.AddFlags(ActivityFlags.ClearTask);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public AdapterStatus Status
        {
            get
            {
                if ((int)Android.OS.Build.VERSION.SdkInt < 18)
                    return AdapterStatus.Unsupported;

                if (this.manager?.Adapter == null)
                    return AdapterStatus.Unsupported;

                if (!this.manager.Adapter.IsEnabled)
                    return AdapterStatus.PoweredOff;

                switch (this.manager.Adapter.State)
                {
                    case State.Disconnected:
                    case State.Disconnecting:
                    case State.Off:
                    case State.TurningOff:
                        return AdapterStatus.PoweredOff;

                    case State.On:
                    case State.Connected:
                        return AdapterStatus.PoweredOn;
                }
                // States not listed above, such as TurningOn, fall through to Unknown.
                return AdapterStatus.Unknown;
            }
        }
    }
}
