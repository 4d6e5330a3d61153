/*
 * Declares a contract for gathering host details (system, disk, IP, MAC, board and processor
 * data); several queries take a server name, and some also take user credentials.
 */
using System.Collections.Generic;

namespace PELDEBEX.Library.WMIInfo
{
    public interface IServerInfo
    {
        string GetSystemInfo(string serverName, string userName, string password);
        string GetSystemInfo(string serverName);

        /// <summary>
        /// The two disk overloads return different shapes: one dictionary with object values for a
        /// single disk, or a list of string-valued dictionaries for a server.
        /// </summary>
        Dictionary<string, object> GetDiskInfo(string disk);
        List<Dictionary<string, string>> GetDiskInfo(string serverName, string userName, string password);

        string GetIPs(string serverName, string userName, string password);
        string[] GetIPsFromLocalHost();
        IList<string> GetMacAddresses();

        BaseBoardInfo GetBaseBoardInfo();
        ProcessorInfo GetProcessorInfo();
    }
}
