/*
 * Platform hook that opens the app's store page for rating.
 */
namespace PriteDor.Service
{
    public interface IRatingHelper
    {
        void OpenAppStore();
    }
}
