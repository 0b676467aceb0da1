/*
 * Server response codes with explicit values, so a cast to int gives a fixed number; for example
 * InvalidAttributeLength is 13.
 */
namespace Plugin.BluetoothLE.Server
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        InsufficientAuthentication = 5,
        RequestNotSupported = 6,
        InvalidOffset = 7,
        InvalidAttributeLength = 13,
        InsufficientEncryption = 15,
        InsufficientResources = 0x8F,
        Failure = 0x101
    }
}
