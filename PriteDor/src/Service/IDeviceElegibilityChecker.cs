/*
 * Device eligibility check and the two reasons it fails.
 */
namespace PriteDor.Service
{
    public interface IDeviceElegibilityChecker
    {
        DeviceStatus IsDeviceElegible();
    }

    public enum DeviceErr
    {
        PLAY_SERVICES,
        SECURE_LOCK
    }
}
