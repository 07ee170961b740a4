// Stand-in for the Windows add-on of DeviceId (DeviceId.Windows / DeviceId.Windows.Wmi):
// AddProcessorId and AddMotherboardSerialNumber, read from the registry on Windows and from
// /proc and /sys on Linux.
using System;
using System.IO;
using System.Linq;
using System.Text;
using DeviceId.Components;
using Microsoft.Win32;

namespace DeviceId
{
    public static class DeviceIdBuilderWindowsExtensions
    {
        private static readonly string[] _cpuInfoKeys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU part", "CPU revision" };

        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", new DeviceIdComponent(ReadProcessorId));
        }

        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", new DeviceIdComponent(ReadMotherboardSerialNumber));
        }

        /// <summary>
        /// The processor's vendor and signature (family, model, stepping).
        /// </summary>
        private static string ReadProcessorId()
        {
            if (OperatingSystem.IsWindows())
            {
                const string cpuKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0";
                return $"{Registry.GetValue(cpuKey, "VendorIdentifier", null)} {Registry.GetValue(cpuKey, "Identifier", null)}".Trim();
            }
            // The first processor's block of /proc/cpuinfo, without the values that vary (MHz, ids).
            var lines = File.ReadLines("/proc/cpuinfo").TakeWhile(line => line.Trim().Length > 0)
                .Select(line => line.Split(':', 2))
                .Where(parts => parts.Length == 2 && _cpuInfoKeys.Contains(parts[0].Trim()))
                .Select(parts => parts[1].Trim());
            return string.Join(" ", lines);
        }

        private static string ReadMotherboardSerialNumber()
        {
            if (OperatingSystem.IsWindows())
            {
                // Raw SMBIOS tables, after the 8-byte header of the RawSMBIOSData structure.
                var data = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\mssmbios\Data", "SMBiosData", null) as byte[];
                return data == null ? null : ReadBaseboardSerial(data, 8);
            }
            const string boardSerialFile = "/sys/class/dmi/id/board_serial";
            return File.Exists(boardSerialFile) ? File.ReadAllText(boardSerialFile).Trim() : null;
        }

        /// <summary>
        /// The serial number string of the SMBIOS baseboard structure (type 2, string index at offset 7).
        /// </summary>
        private static string ReadBaseboardSerial(byte[] data, int offset)
        {
            while (offset + 4 <= data.Length)
            {
                int type = data[offset];
                int stringsStart = offset + data[offset + 1];
                int stringsEnd = stringsStart;
                while (stringsEnd + 1 < data.Length && (data[stringsEnd] != 0 || data[stringsEnd + 1] != 0))
                {
                    stringsEnd++;
                }
                if (type == 2 && data[offset + 1] > 7 && data[offset + 7] > 0)
                {
                    var strings = Encoding.ASCII.GetString(data, stringsStart, stringsEnd - stringsStart).Split('\0');
                    return data[offset + 7] <= strings.Length ? strings[data[offset + 7] - 1].Trim() : null;
                }
                if (type == 127)
                {
                    break;
                }
                offset = stringsEnd + 2;
            }
            return null;
        }
    }
}
