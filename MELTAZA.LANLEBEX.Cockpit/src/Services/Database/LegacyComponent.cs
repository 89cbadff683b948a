/*
 * Row shape read from the older database; migration copies DeviceAddress, Name and DeviceName into
 * new devices and drops the rest.
 */
namespace MELTAZA.LANLEBEX.Cockpit.Services.Database
{
    public class LegacyComponent
    {
        public long Id { get; set; }

        public string DeviceName { get; set; }

        public string DeviceAddress { get; set; }
        public byte[] Password { get; set; }

        public string Model { get; set; }

        public string Name { get; set; }

    }

}
