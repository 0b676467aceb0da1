/*
 * Lets callers check IsSupported and then receive found adapters through an observable.
 */
using System;

namespace Plugin.BluetoothLE
{
    public interface IAdapterScanner
    {
        bool IsSupported { get; }
        IObservable<IAdapter> FindAdapters();
    }
}
