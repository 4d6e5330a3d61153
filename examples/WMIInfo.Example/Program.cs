using System;
using System.Collections.Generic;
using System.Net;
#if WMI_STUB
using System.Management;
#endif
using PELDEBEX.Library.WMIInfo;

namespace WMIInfo.Example
{
    class Program
    {
        static void Main()
        {
#if WMI_STUB
            // На Linux WMI заменяет заглушка из stubs/: заполняем её данными этой машины
            WmiRepository.Add(".", "Win32_Processor", new Dictionary<string, object> { ["CurrentClockSpeed"] = 3400u, ["Manufacturer"] = "GenuineIntel", ["Name"] = "Intel(R) Core(TM) i7", ["DeviceID"] = "CPU0", ["ProcessorId"] = "BFEBFBFF000906EA", ["UniqueId"] = null, ["Version"] = "" });
            WmiRepository.Add(".", "Win32_ComputerSystem", new Dictionary<string, object> { ["TotalPhysicalMemory"] = 17179869184UL });
            WmiRepository.Add(".", "Win32_LogicalDisk", new Dictionary<string, object> { ["DeviceID"] = "C:", ["FreeSpace"] = 107374182400UL, ["Description"] = "Local Fixed Disk", ["DriveType"] = 3u, ["Size"] = 512105930752UL });
            WmiRepository.Add(".", "Win32_DiskDrive", new Dictionary<string, object> { ["DeviceID"] = @"\\.\PHYSICALDRIVE0", ["Signature"] = 2864434397u, ["Size"] = 512105932800UL, ["Model"] = "Samsung SSD 970", ["MediaType"] = "Fixed hard disk media" });
            WmiRepository.Add(".", "Win32_DiskDrive", new Dictionary<string, object> { ["DeviceID"] = @"\\.\PHYSICALDRIVE1", ["Signature"] = null, ["Size"] = 31457280000UL, ["Model"] = "USB Flash Disk", ["MediaType"] = "Removable Media" });
            WmiRepository.Add(".", "Win32_NetworkAdapterConfiguration", new Dictionary<string, object> { ["IPEnabled"] = true, ["IPAddress"] = new[] { "192.168.1.10", "fe80::1" }, ["MacAddress"] = "00:1A:2B:3C:4D:5E" });
            WmiRepository.Add(".", "Win32_NetworkAdapterConfiguration", new Dictionary<string, object> { ["IPEnabled"] = false, ["IPAddress"] = null, ["MacAddress"] = "00:1A:2B:3C:4D:5F" });
            WmiRepository.Add(".", "Win32_BaseBoard", new Dictionary<string, object> { ["Manufacturer"] = "ASUSTeK", ["Name"] = "Base Board", ["Product"] = "PRIME B360M-A", ["Model"] = null, ["Version"] = "Rev X.0x", ["SerialNumber"] = "190436735400123" });
#endif
            IServerInfo info = new ServerInfo();
            var host = Dns.GetHostName();
            Console.WriteLine("GetSystemInfo: " + info.GetSystemInfo(host, null, null));
            Console.WriteLine("GetSystemInfo (current user): " + info.GetSystemInfo(host));
            Console.WriteLine("GetDiskInfo(C): " + string.Join(", ", info.GetDiskInfo("C")));
            foreach (var disk in info.GetDiskInfo(host, null, null))
            {
                Console.WriteLine("GetDiskInfo: " + string.Join(", ", disk));
            }
            Console.WriteLine("GetIPs: " + info.GetIPs(host, null, null));
            Console.WriteLine("GetIPsFromLocalHost: " + string.Join(", ", info.GetIPsFromLocalHost()));
            Console.WriteLine("GetMacAddresses: " + string.Join(", ", info.GetMacAddresses()));
            var board = info.GetBaseBoardInfo();
            Console.WriteLine($"GetBaseBoardInfo: {board.Manufacturer}, {board.Name}, {board.Product}, {board.Model}, {board.Version}, {board.SerialNumber}");
            var cpu = info.GetProcessorInfo();
            Console.WriteLine($"GetProcessorInfo: {cpu.Manufacturer}, {cpu.Name}, {cpu.DeviceID}, {cpu.ProcessorId}, {cpu.UniqueId}, {cpu.Version}");
        }
    }
}
