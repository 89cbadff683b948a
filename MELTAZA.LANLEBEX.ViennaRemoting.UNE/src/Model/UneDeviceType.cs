/*
 * Lists the device types with fixed values 0 to 5, and Unknown as 6.
 */
namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    public enum UneDeviceType
    {
        Genium = 0,
        GeniumX3 = 1,
        Meridium = 2,
        CLeg = 3,
        Pelbedor = 4,
        CeniorLeg = 5,
        Unknown = 6
    }
}
