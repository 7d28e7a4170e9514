/*
 * Platform hook that opens the settings for choosing a device lock.
 */
namespace PriteDor.Service
{
    public interface ISecureLockSettingsHelper
    {
        void OpenSecureLockSettings();
    }
}
