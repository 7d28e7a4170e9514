/*
 * Platform hook returning the app version as display text.
 */
namespace PriteDor.Service
{
    public interface IAppVersionHelper
    {
        string GetDisplayVersion();
    }
}
