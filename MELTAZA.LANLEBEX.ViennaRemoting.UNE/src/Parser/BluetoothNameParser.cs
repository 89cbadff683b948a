using System.Text.RegularExpressions;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser
{
    /// <summary>
    /// Reads a UNE device's Bluetooth name: the product name, a bracketed type code, then the
    /// serial number (e.g. "OB_17KO1[3]7001234").
    /// </summary>
    public static class BluetoothNameParser
    {
        /// <summary>Returns null for a name of another form.</summary>
        public static UneDeviceName ParseBluetoothName(string name)
        {
            var match = Regex.Match(name ?? string.Empty, @"^[^\[]+\[[^\]]*\](.+)$");
            return match.Success
                ? new UneDeviceName { FullName = name, SerialNumber = match.Groups[1].Value }
                : null;
        }
    }
}
