/*
 * Holds a device's id and operating system name as settable strings.
 */
namespace Lemon.Core.Client
{
    public class DeviceInfo
    {
        public string DeviceId { get; set; }

        public string OS { get; set; }
    }
}
