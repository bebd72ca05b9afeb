// Stand-in for STMicroelectronics' STM32_Programmer_CLI (it can't be had here), written from the
// calls of StmCmd; it writes nothing to a device. Real updates need the maker's programmer in its place.
//   -l                             lists the DFU devices: on Windows the PnP entities whose name
//                                  starts with DFU or STM32 (the serial is the last segment of the
//                                  device id); where WMI is not there, none.
//   -c port=<index> -w <file> -s   checks that the file is Intel HEX and reports the operation.
using System.Globalization;
using System.Management;

if (args.Contains("-l"))
{
    if (OperatingSystem.IsWindows())
    {
        var index = 1;
        foreach (var device in new ManagementClass("Win32_PnPEntity").GetInstances())
        {
            var name = device.GetPropertyValue("Name")?.ToString()?.ToUpper();
            if (name?.StartsWith("DFU") == true || name?.StartsWith("STM32") == true)
            {
                Console.Write($"Device Index           : USB{index++}\r\n");
                Console.Write($"Serial number          : {device.GetPropertyValue("DeviceID")?.ToString()?.Split('\\').Last()}\r\n");
            }
        }
    }
    return 0;
}

var write = Array.IndexOf(args, "-w");
var file = write >= 0 && write + 1 < args.Length ? args[write + 1] : null;
if (file is null || !File.Exists(file))
{
    Console.WriteLine($"Error: file not found: {file}");
    return 1;
}
if (!IsIntelHex(File.ReadAllLines(file)))
{
    Console.WriteLine($"Error: wrong file format: {file} is not Intel HEX");
    return 1;
}
Console.WriteLine($"Memory programming of {Path.GetFileName(file)} on {args.FirstOrDefault(a => a.StartsWith("port="))}");
Console.WriteLine("Start operation achieved successfully");
return 0;

// Every record: ':', byte count, address, type, data and a checksum that makes the bytes sum to 0;
// the last record is the end-of-file record (type 01).
static bool IsIntelHex(string[] lines)
{
    var records = lines.Where(l => l.Trim().Length > 0).Select(l => l.Trim()).ToList();
    foreach (var record in records)
    {
        if (record[0] != ':' || record.Length < 11 || record.Length % 2 == 0
            || !record.Skip(1).All(Uri.IsHexDigit))
            return false;
        var bytes = Convert.FromHexString(record[1..]);
        if (bytes[0] != bytes.Length - 5 || bytes.Sum(b => b) % 256 != 0)
            return false;
    }
    return records.Count > 0 && records[^1].StartsWith(":00000001", true, CultureInfo.InvariantCulture);
}
