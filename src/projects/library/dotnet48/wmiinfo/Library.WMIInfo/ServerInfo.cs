/*
 * Reads hardware and network details from the machine through WMI queries on root\cimv2 and
 * returns them as text, dictionaries, lists or the BaseBoardInfo and ProcessorInfo holders.
 * Methods that take a server name plus a login first decide whether the target is this machine.
 * They do this by comparing the name with the local host name and its resolved addresses, then
 * build a ManagementScope with or without the login. Both GetSystemInfo overloads turn raw counts
 * into text through FormatClockSpeed and FormatMemorySize. Methods without a server argument query
 * the local machine only, and the only shared state is the static logger.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Net;
using System.Reflection;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Library.WMIInfo
{
    public class ServerInfo : IServerInfo
    {
        /// <summary>
        /// Получение спецификации на клиентской или серверной машине
        /// </summary>
        /// <param name="serverName">IP сервера</param>
        /// <param name="userName">Логин</param>
        /// <param name="password">Пароль</param>
        /// <returns>Спецификация сервера - частота ЦП и кол-во памяти</returns>
        public string GetSystemInfo(string serverName, string userName, string password)
        {
            string connectPath = string.Empty;
            string spec = string.Empty;
            var connection = new ConnectionOptions();

            var hostName = Dns.GetHostName();
            var addressList = Dns.GetHostEntry(hostName).AddressList;
            // Decides between the local and the remote target. When serverName equals the host
            // name or the text of any local address, the loop stops with an empty connectPath and
            // no login. Otherwise connectPath and the login are set. The comparison is on text
            // only, so any other spelling of this machine takes the remote branch, and an empty
            // address list leaves the local choice in place.
            for (int i = 0; i < addressList.Length; i++)
            {
                if (string.Compare(serverName, hostName, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(serverName, addressList[i].ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectPath = string.Empty;
                    // The options object is replaced here because earlier iterations may already
                    // have copied userName and password into it before the match was found.
                    connection = new ConnectionOptions();
                    break;
                }
                else
                {
                    connectPath = serverName;
                    connection.Username = userName;
                    connection.Password = password;
                }
            }
            // In the local branch connectPath is empty, so the server segment of the path is left
            // blank.
            var scope = new ManagementScope(@"\\" + connectPath + @"\root\cimv2", connection);
            var query = new ObjectQuery(@"SELECT CurrentClockSpeed FROM Win32_Processor");
            using (var managementObjectSearcher = new ManagementObjectSearcher(scope, query))
            {
                // Each row assigns spec rather than appending to it, so with several processors
                // only the last CurrentClockSpeed survives. This query must run before the memory
                // query, or its assignment would erase the RAM text. For example, 3400 becomes
                // "CPU: 3.4 Ghz" under a culture that uses a dot.
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    spec = "CPU: " + FormatClockSpeed(long.Parse(obj["CurrentClockSpeed"].ToString()));
                }
            }
            query = new ObjectQuery(@"SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
            using (var managementObjectSearcher = new ManagementObjectSearcher(scope, query))
            {
                // Each row appends to spec. If the processor query returned no rows, the result
                // starts with a space, for example " RAM: 16777216 Kb" for 17179869184 bytes.
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    spec += " RAM: " + FormatMemorySize(long.Parse(obj["TotalPhysicalMemory"].ToString()), false);
                }
            }

            return spec;
        }

        /// <summary>
        /// Получение спецификации машины с учётными данными текущего пользователя
        /// </summary>
        /// <returns>Частота ЦП и кол-во оперативной памяти</returns>
        public string GetSystemInfo(string serverName)
        {
            string spec = string.Empty;
            var connection = new ConnectionOptions();

            // Unlike the three-argument overload, there is no local check here: serverName goes
            // straight into the path, and the default options carry no login, so the caller's own
            // account is used.
            var scope = new ManagementScope(@"\\" + serverName + @"\root\cimv2", connection);
            var query = new ObjectQuery(@"SELECT CurrentClockSpeed FROM Win32_Processor");
            using (var managementObjectSearcher = new ManagementObjectSearcher(scope, query))
            {
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    spec = "CPU: " + FormatClockSpeed(long.Parse(obj["CurrentClockSpeed"].ToString()));
                }
            }
            query = new ObjectQuery(@"SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
            using (var managementObjectSearcher = new ManagementObjectSearcher(scope, query))
            {
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    spec += " RAM: " + FormatMemorySize(long.Parse(obj["TotalPhysicalMemory"].ToString()), false);
                }
            }

            return spec;
        }

        /// <summary>
        /// Метод получения информации о диске
        /// </summary>
        /// <param name="disk">Буква системного диска</param>
        /// <returns>Размер диска и размер свободного пространства на диске</returns>
        public Dictionary<string, object> GetDiskInfo(string disk)
        {
            var result = new Dictionary<string, object>();
            // A null disk becomes empty, and backslashes and single quotes are escaped so the
            // value can sit inside the quoted WQL literal. Callers pass only the letter because
            // ":" is appended, so "C" gives DeviceID='C:'.
            var escapedDisk = (disk ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            // No scope is given, so the query runs on the local machine. Every returned row
            // overwrites the same four keys, and the values stay as raw WMI objects rather than
            // strings.
            foreach (ManagementObject mo in new ManagementObjectSearcher(new WqlObjectQuery("select * from Win32_LogicalDisk where DeviceID='" + escapedDisk + ":'")).Get())
            {
                result["FreeSpace"] = mo["FreeSpace"];
                result["Model"] = mo["Description"];
                result["MediaType"] = mo["DriveType"];
                result["Size"] = mo["Size"];
            }
            // When no disk matched, placeholders are stored: text for FreeSpace and Model, and the
            // numbers 0 and 1 for MediaType and Size. Callers therefore receive different value
            // types than in the found case.
            if (result.Count == 0)
            {
                result["FreeSpace"] = "Нет данных";
                result["Model"] = "Нет данных";
                result["MediaType"] = 0;
                result["Size"] = 1;
            }
            return result;
        }

        /// <summary>
        /// Метод получения информации о диске
        /// </summary>
        /// <param name="serverName">IP машины</param>
        /// <param name="userName">Логин машине</param>
        /// <param name="password">Пароль машине</param>
        public List<Dictionary<string, string>> GetDiskInfo(string serverName, string userName, string password)
        {
            var output = new List<Dictionary<string, string>>();
            string connectPath = "";
            var connection = new ConnectionOptions();
            var hostName = Dns.GetHostName();
            var addressList = Dns.GetHostEntry(hostName).AddressList;
            for (int i = 0; i < addressList.Length; i++)
            {
                // This is the same local or remote test as in GetSystemInfo, except that a null or
                // empty serverName also selects the local branch.
                if (string.IsNullOrEmpty(serverName) || string.Compare(serverName, hostName, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(serverName, addressList[i].ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectPath = string.Empty;
                    connection = new ConnectionOptions();
                    break;
                }
                else
                {
                    connectPath = serverName;
                    connection.Username = userName;
                    connection.Password = password;
                }
            }
            var scope = new ManagementScope(@"\\" + connectPath + @"\root\cimv2", connection);
            var query = new ObjectQuery(@"SELECT * FROM Win32_DiskDrive");
            using (var managementObjectSearcher = new ManagementObjectSearcher(scope, query))
            {
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    var disk = new Dictionary<string, string>();
                    // DeviceID is read for every drive, but the dictionary is added to the output
                    // only when Signature is non-null. The other properties are then converted
                    // with ToString.
                    disk["DeviceID"] = obj["DeviceID"].ToString();
                    if (obj["Signature"] != null)
                    {
                        disk["Signature"] = obj["Signature"].ToString();
                        disk["Size"] = obj["Size"].ToString();
                        disk["Model"] = obj["Model"].ToString();
                        disk["MediaType"] = obj["MediaType"].ToString();
                        output.Add(disk);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Метод получения списка IP адресов на машине
        /// </summary>
        /// <param name="serverName">IP машины</param>
        /// <param name="userName">Логин машине</param>
        /// <param name="password">Пароль машине</param>
        /// <returns>Список IP адресов разделенных ;</returns>
        public string GetIPs(string serverName, string userName, string password)
        {
            string output = string.Empty;
            string connectPath = string.Empty;
            var connection = new ConnectionOptions();
            var hostName = Dns.GetHostName();
            var addressList = Dns.GetHostEntry(hostName).AddressList;

            for (int i = 0; i < addressList.Length; i++)
            {
                // This is the same host test as in GetSystemInfo; unlike GetDiskInfo, an empty
                // serverName is not treated as local here.
                if (string.Compare(serverName, hostName, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(serverName, addressList[i].ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectPath = string.Empty;
                    connection = new ConnectionOptions();
                    break;
                }
                else
                {
                    connectPath = serverName;
                    connection.Username = userName;
                    connection.Password = password;
                }
            }
            var scope = new ManagementScope(@"\\" + connectPath + @"\root\cimv2", connection);
            var query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration");
            using (var managementObjectSearcher = new ManagementObjectSearcher(scope, query))
            {
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    // Only IP-enabled adapters contribute, and each of their addresses is followed
                    // by a ";" separator.
                    if ((bool)obj["IPEnabled"])
                    {
                        foreach (var address in (string[])obj["IPAddress"])
                        {
                            output = output + address + ";";
                        }
                    }
                }
            }

            // This drops the final separator, so two addresses A and B build "A;B;" and return
            // "A;B". With no enabled adapter the result stays empty.
            if (output.EndsWith(";"))
            {
                output = output.Substring(0, output.Length - 1);
            }

            return output;
        }

        /// <summary>
        /// Метод получения списка IP адресов на локальной машине
        /// </summary>
        /// <returns>Массив IP адресов</returns>
        public string[] GetIPsFromLocalHost()
        {
            List<string> ret = new List<string>();
            // Any failure during the query is logged and swallowed. Addresses gathered before the
            // failure are still returned, and an early failure yields an empty array.
            try
            {
                ManagementObjectSearcher ipServerSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
                foreach (ManagementObject obj in ipServerSearcher.Get())
                {
                    if ((bool)obj["IPEnabled"])
                    {
                        foreach (var address in (string[])obj["IPAddress"])
                        {
                            ret.Add(address);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "GetIPsFromLocalHost");
            }
            return ret.ToArray();
        }

        public IList<string> GetMacAddresses()
        {
            List<string> output = new List<string>();

            // The local class is read without a try block, so WMI errors reach the caller. The
            // using blocks dispose both the class and its instance collection.
            using (var mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (var moc = mc.GetInstances())
            {
                foreach (var mo in moc)
                {
                    // An adapter is skipped unless it is IP-enabled and reports a MAC address.
                    if ((bool)mo["IPEnabled"])
                    {
                        if (mo["MacAddress"] != null)
                        {
                            output.Add(mo["MacAddress"].ToString());
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Метод получения информации о базовой плате
        /// </summary>
        /// <returns>Инф. о базовой плате</returns>
        public BaseBoardInfo GetBaseBoardInfo()
        {
            var output = new BaseBoardInfo();
            var mc = new ManagementClass("Win32_BaseBoard");
            // Each instance overwrites all six fields, so the last board listed wins. With no
            // instances every property stays null.
            foreach (ManagementObject mo in mc.GetInstances())
            {
                output.Manufacturer = (string)mo.Properties["Manufacturer"].Value;
                output.Name = (string)mo.Properties["Name"].Value;
                output.Product = (string)mo.Properties["Product"].Value;
                output.Model = (string)mo.Properties["Model"].Value;
                output.Version = (string)mo.Properties["Version"].Value;
                output.SerialNumber = (string)mo.Properties["SerialNumber"].Value;
            }

            return output;
        }

        /// <summary>
        /// Метод получения информации о процессоре
        /// </summary>
        /// <returns>Инф. о процессоре</returns>
        public ProcessorInfo GetProcessorInfo()
        {
            var output = new ProcessorInfo();
            var mc = new ManagementClass("Win32_Processor");
            // Each instance overwrites all six fields, so on machines with several processors only
            // the last Win32_Processor instance is reported. With none, every property stays null.
            foreach (ManagementObject mo in mc.GetInstances())
            {
                output.Manufacturer = (string)mo.Properties["Manufacturer"].Value;
                output.Name = (string)mo.Properties["Name"].Value;
                output.DeviceID = (string)mo.Properties["DeviceID"].Value;
                output.ProcessorId = (string)mo.Properties["ProcessorId"].Value;
                output.UniqueId = (string)mo.Properties["UniqueId"].Value;
                output.Version = (string)mo.Properties["Version"].Value;
            }

            return output;
        }


        /// <summary>
        /// Converts bytes to kilobytes by integer division, unless kilobyte says the value is
        /// already in KB. Below 1024 the text is "0" for zero and "0.0" for anything else,
        /// negatives included. A new NumberFormatInfo has culture-independent settings, so "n0"
        /// inserts commas that Replace then strips. For example, 1536 bytes gives "1 Kb" and
        /// 17179869184 gives "16777216 Kb".
        /// </summary>
        static string FormatMemorySize(Int64 bytes, bool kilobyte)
        {
            var numberFormat = new NumberFormatInfo();

            string result;
            if (bytes < 1024)
            {
                result = bytes == 0 ? "0" : "0.0";
            }
            else
            {
                long val;
                if (!kilobyte)
                {
                    val = bytes / 1024;
                }
                else
                {
                    val = bytes;
                }
                result = val.ToString("n0", numberFormat);
                result = result.Replace(numberFormat.NumberGroupSeparator, "");
            }

            return result + " Kb";
        }

        /// <summary>
        /// Takes megahertz. Values under 1000 stay whole, so 800 gives "800 Mhz". Larger values use
        /// float division and the current culture's decimal separator, so 2600 gives "2.6 Ghz"
        /// under a dot culture.
        /// </summary>
        static string FormatClockSpeed(Int64 value)
        {
            string clockSpeed;

            if (value < 1000)
            {
                clockSpeed = value.ToString() + " Mhz";
            }
            else
            {
                clockSpeed = (value / 1000F).ToString() + " Ghz";
            }

            return clockSpeed;

        }

        /// <summary>
        /// The logger is created once for the declaring type found through reflection, and only
        /// GetIPsFromLocalHost writes to it.
        /// </summary>
        private static readonly ILogger logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    }
}
