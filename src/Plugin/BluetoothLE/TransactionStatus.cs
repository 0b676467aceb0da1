/*
 * States of a reliable write transaction, with Active as the zero value.
 */
namespace Plugin.BluetoothLE
{
    public enum TransactionStatus
    {
        Active,
        Committing,
        Committed,
        Aborted
    }
}
