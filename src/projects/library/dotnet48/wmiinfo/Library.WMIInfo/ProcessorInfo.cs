/*
 * Holds six processor description strings, which ServerInfo.GetProcessorInfo fills from a
 * Win32_Processor WMI instance.
 */
namespace PELDEBEX.Library.WMIInfo
{
    public class ProcessorInfo
    {
        public string Manufacturer { get; set; }

        public string Name { get; set; }

        public string DeviceID { get; set; }

        public string ProcessorId { get; set; }

        public string UniqueId { get; set; }

        public string Version { get; set; }
    }
}
