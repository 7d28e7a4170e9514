namespace PriteDor.Service
{
    /// <summary>
    /// Result of the device check; ErrorType tells which requirement failed when not eligible.
    /// </summary>
    public class DeviceStatus
    {
        public bool IsElegible;
        public DeviceErr ErrorType;
    }
}
