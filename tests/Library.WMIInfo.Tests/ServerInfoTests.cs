/*
 * Tests ServerInfo through IServerInfo against the WMI stub, with no real WMI. The constructor
 * clears the stub's static repository and refills it with fixed instances for the local machine
 * "." and for "srv01", so each test starts from the same data. Each test calls one method and
 * compares the result with values taken from those instances: local names and addresses are
 * expected to give the "." data, and "srv01" its own. One test attaches a capturing provider to
 * AppLogger's shared factory to check what a failure logs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using Microsoft.Extensions.Logging;
using PELDEBEX.Library.WMIInfo;
using PELDEBEX.Utils.Common;
using Xunit;

namespace PELDEBEX.Library.WMIInfo.Tests
{
    // Одна коллекция: тесты делят статическое хранилище заглушки WMI и не идут параллельно
    public class ServerInfoTests
    {
        readonly IServerInfo info = new ServerInfo();
        readonly string host = Dns.GetHostName();
        // Последний адрес этой машины: если их несколько, он не первый в списке
        readonly string lastAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Last().ToString();

        public ServerInfoTests()
        {
            // Fixes number formatting, so 3400 Mhz comes out as "3.4 Ghz" with a dot whatever the
            // machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // xUnit runs this constructor before each test, and the repository is static, so
            // without Clear every test would add these instances again and the Single and
            // exact-list checks would fail.
            WmiRepository.Clear();
            Add(".", "Win32_Processor", "CurrentClockSpeed", 3400u, "Manufacturer", "GenuineIntel", "Name", "Core i7", "DeviceID", "CPU0", "ProcessorId", "BFEBFBFF", "UniqueId", "U1", "Version", "V2");
            Add(".", "Win32_ComputerSystem", "TotalPhysicalMemory", 17179869184UL);
            Add(".", "Win32_LogicalDisk", "DeviceID", "C:", "FreeSpace", 1000UL, "Description", "Local Fixed Disk", "DriveType", 3u, "Size", 5000UL);
            Add(".", "Win32_DiskDrive", "DeviceID", "PD0", "Signature", 7u, "Size", 512UL, "Model", "SSD", "MediaType", "Fixed");
            Add(".", "Win32_DiskDrive", "DeviceID", "PD1", "Signature", null, "Size", 64UL, "Model", "USB", "MediaType", "Removable");
            Add(".", "Win32_NetworkAdapterConfiguration", "IPEnabled", true, "IPAddress", new[] { "192.168.1.10", "fe80::1" }, "MacAddress", "00:1A");
            Add(".", "Win32_NetworkAdapterConfiguration", "IPEnabled", false, "IPAddress", new[] { "10.1.1.1" }, "MacAddress", "00:1B");
            // Enabled adapter with no MAC: its address counts for the IP methods, but
            // GetMacAddresses must skip it.
            Add(".", "Win32_NetworkAdapterConfiguration", "IPEnabled", true, "IPAddress", new[] { "10.0.0.5" }, "MacAddress", null);
            Add(".", "Win32_BaseBoard", "Manufacturer", "ASUS", "Name", "Base Board", "Product", "B360", "Model", "M1", "Version", "1.0", "SerialNumber", "SN1");
            Add("srv01", "Win32_Processor", "CurrentClockSpeed", 800u);
            Add("srv01", "Win32_ComputerSystem", "TotalPhysicalMemory", 8589934592UL);
        }

        /// <summary>
        /// Builds the property set from alternating name/value arguments; each name must be a
        /// string, and an odd count throws at pairs[i + 1].
        /// </summary>
        static void Add(string machine, string className, params object[] pairs)
        {
            var properties = new Dictionary<string, object>();
            for (var i = 0; i < pairs.Length; i += 2)
            {
                properties[(string)pairs[i]] = pairs[i + 1];
            }
            WmiRepository.Add(machine, className, properties);
        }

        [Fact]
        public void GetSystemInfoDropsCredentialsForThisHostAndFormatsClockAndRam()
        {
            // The stub throws for credentials on "." (this host's name maps there), so these pass
            // only if ServerInfo drops them locally. 3400 Mhz gives "3.4 Ghz", and 17179869184
            // bytes / 1024 = 16777216 Kb.
            Assert.Equal("CPU: 3.4 Ghz RAM: 16777216 Kb", info.GetSystemInfo(host, "admin", "secret"));
            Assert.Equal("CPU: 3.4 Ghz RAM: 16777216 Kb", info.GetSystemInfo(lastAddress, "admin", "secret"));
            Assert.Equal("CPU: 3.4 Ghz RAM: 16777216 Kb", info.GetSystemInfo(host.ToUpperInvariant(), "admin", "secret"));
            // For a remote name the credentials are kept. 800 stays "800 Mhz", and 8589934592 /
            // 1024 = 8388608 Kb.
            Assert.Equal("CPU: 800 Mhz RAM: 8388608 Kb", info.GetSystemInfo("srv01", "admin", "secret"));
        }

        [Fact]
        public void GetSystemInfoWithCurrentUserAsksTheServer()
        {
            Assert.Equal("CPU: 800 Mhz RAM: 8388608 Kb", info.GetSystemInfo("srv01"));
        }

        [Fact]
        public void GetDiskInfoOfLetterReadsLogicalDiskOrGivesNoData()
        {
            // Description is returned as Model and DriveType as MediaType, with the raw WMI types
            // kept (ulong, uint).
            Assert.Equal(new Dictionary<string, object> { ["FreeSpace"] = 1000UL, ["Model"] = "Local Fixed Disk", ["MediaType"] = 3u, ["Size"] = 5000UL }, info.GetDiskInfo("C"));
            // With no such letter, the values are placeholders of mixed types: text, int 0 and int
            // 1.
            Assert.Equal(new Dictionary<string, object> { ["FreeSpace"] = "Нет данных", ["Model"] = "Нет данных", ["MediaType"] = 0, ["Size"] = 1 }, info.GetDiskInfo("Z"));
        }

        [Fact]
        public void GetDiskInfoOfServerLeavesOutDisksWithoutSignature()
        {
            // An empty name means the local machine. PD1 is left out for its null Signature, and
            // PD0's values become strings ("7", "512").
            var disk = Assert.Single(info.GetDiskInfo("", "admin", "secret"));
            Assert.Equal(disk, Assert.Single(info.GetDiskInfo(lastAddress, "admin", "secret")));
            Assert.Equal(new Dictionary<string, string> { ["DeviceID"] = "PD0", ["Signature"] = "7", ["Size"] = "512", ["Model"] = "SSD", ["MediaType"] = "Fixed" }, disk);
        }

        [Fact]
        public void GetIPsJoinsAddressesOfEnabledAdapters()
        {
            Assert.Equal("192.168.1.10;fe80::1;10.0.0.5", info.GetIPs(host, "admin", "secret"));
            Assert.Equal("192.168.1.10;fe80::1;10.0.0.5", info.GetIPs(lastAddress, "admin", "secret"));
        }

        [Fact]
        public void GetIPsFromLocalHostReadsEnabledAdapters()
        {
            Assert.Equal(new[] { "192.168.1.10", "fe80::1", "10.0.0.5" }, info.GetIPsFromLocalHost());
        }

        [Fact]
        public void GetIPsFromLocalHostLogsFailureAndKeepsAddressesReadBefore()
        {
            var provider = new CapturingProvider();
            AppLogger.LoggerFactory.AddProvider(provider);
            // Added after the other adapters, so the method reads the three earlier addresses
            // before this null IPAddress fails.
            Add(".", "Win32_NetworkAdapterConfiguration", "IPEnabled", true, "IPAddress", null, "MacAddress", "00:1C");

            Assert.Equal(new[] { "192.168.1.10", "fe80::1", "10.0.0.5" }, info.GetIPsFromLocalHost());
            // Exactly one entry: at Error level, with the method name as its text and the
            // NullReferenceException attached.
            var entry = Assert.Single(provider.Entries);
            Assert.Equal(LogLevel.Error, entry.Level);
            Assert.Equal("GetIPsFromLocalHost", entry.Message);
            Assert.IsType<NullReferenceException>(entry.Exception);
        }

        [Fact]
        public void GetMacAddressesSkipsDisabledAdaptersAndMissingMac()
        {
            // Only the first adapter is both enabled and has a MAC.
            Assert.Equal(new[] { "00:1A" }, info.GetMacAddresses());
        }

        [Fact]
        public void GetBaseBoardInfoReadsEachProperty()
        {
            var board = info.GetBaseBoardInfo();
            Assert.Equal(new[] { "ASUS", "Base Board", "B360", "M1", "1.0", "SN1" }, new[] { board.Manufacturer, board.Name, board.Product, board.Model, board.Version, board.SerialNumber });
        }

        [Fact]
        public void GetProcessorInfoReadsEachProperty()
        {
            var cpu = info.GetProcessorInfo();
            Assert.Equal(new[] { "GenuineIntel", "Core i7", "CPU0", "BFEBFBFF", "U1", "V2" }, new[] { cpu.Manufacturer, cpu.Name, cpu.DeviceID, cpu.ProcessorId, cpu.UniqueId, cpu.Version });
        }

        /// <summary>
        /// Serves as its own provider and logger, so every category writes into the same Entries
        /// list. IsEnabled is always true, so nothing is filtered, and the formatter gives the
        /// message text that is checked.
        /// </summary>
        class CapturingProvider : ILoggerProvider, ILogger
        {
            public readonly List<(LogLevel Level, string Message, Exception Exception)> Entries = new List<(LogLevel, string, Exception)>();

            public ILogger CreateLogger(string categoryName) => this;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                Entries.Add((logLevel, formatter(state, exception), exception));
            }

            public bool IsEnabled(LogLevel logLevel) => true;

            public IDisposable BeginScope<TState>(TState state) => null;

            public void Dispose()
            {
            }
        }
    }
}
