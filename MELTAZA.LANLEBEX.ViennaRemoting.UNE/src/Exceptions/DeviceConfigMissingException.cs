/*
 * Exception carrying only a fixed message that the device config is missing.
 */
using System;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions
{
    public class DeviceConfigMissingException : Exception
    {
        public DeviceConfigMissingException() : base("Device config missing" ) { }
    }
}
