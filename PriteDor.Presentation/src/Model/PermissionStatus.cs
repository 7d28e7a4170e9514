/*
 * Two-state result of a permission request: granted or denied.
 */
namespace PriteDor.Presentation.Model
{
    public enum PermissionStatus
    {
        GRANTED,
        DENIED
    }


}
