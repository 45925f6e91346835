/*
 * Extension methods that recover when an assembly was built, either from a time stamp embedded in
 * its informational version or from the link time in its PE file header.
 */
using System;
using System.IO;
using System.Reflection;

namespace AlfaCore;

public static class AssemblyHelper
{
    public static DateTime GetBuildDate(this Assembly assembly)
    {
        // Try to retrieve the version information from informational version
        var infoVersionAttribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
        if (infoVersionAttribute?.InformationalVersion != null)
        {
            // The version contains a part like '...BuildTime+12062025143757.3177659'
            var infoVersion = infoVersionAttribute.InformationalVersion;
            var index = infoVersion.IndexOf("BuildTime+", StringComparison.Ordinal);
            // The marker must come after at least one character; if it is at position 0 or absent,
            // the method falls through to the default.
            if (index > 0)
            {
                infoVersion = infoVersion.Substring(index + "BuildTime+".Length);
                // Everything after the first dot is dropped, leaving fourteen digits read as day,
                // month, four-digit year, hour, minute and second.
                infoVersion = infoVersion.Contains('.') ? infoVersion.Split('.')[0] : infoVersion;
                if (DateTime.TryParseExact(infoVersion, "ddMMyyyyHHmmss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date))
                {
                    return date;
                }
            }
        }

        // default(DateTime), that is DateTime.MinValue, signals that no usable stamp was found.
        return default;
    }

    public static DateTime GetLinkerTime(this Assembly assembly, TimeZoneInfo target = null)
    {
        var filePath = assembly.Location;
        const int cHeaderOffset = 60;
        const int cLinkerTimestampOffset = 8;
        // Only the first 2048 bytes are read, and both header offsets below must fall inside them.
        var buffer = new byte[2048];

        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            stream.Read(buffer, 0, 2048);

        // Offset 60 of the DOS header holds the file position of the PE signature. The COFF time
        // stamp sits 8 bytes past it, after the 4-byte signature, the 2-byte machine field and the
        // 2-byte section count.
        var offset = BitConverter.ToInt32(buffer, cHeaderOffset);
        var secondsSince1970 = BitConverter.ToInt32(buffer, offset + cLinkerTimestampOffset);
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // The stamp counts seconds from the Unix epoch in UTC, and it is converted to target, or
        // to the local zone when target is null.
        var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

        var tz = target ?? TimeZoneInfo.Local;
        var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

        return localTime;
    }
}
