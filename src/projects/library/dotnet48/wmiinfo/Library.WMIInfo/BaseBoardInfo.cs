/*
 * Holds six motherboard description strings, which ServerInfo.GetBaseBoardInfo fills from a
 * Win32_BaseBoard WMI instance.
 */
namespace PELDEBEX.Library.WMIInfo
{
    public class BaseBoardInfo
    {
        public string Manufacturer { get; set; }

        public string Name { get; set; }

        public string Product { get; set; }

        public string Model { get; set; }

        public string Version { get; set; }

        public string SerialNumber { get; set; }
    }
}
