/*
 * Name of the database opened at setup, plus a version number.
 */
namespace MELTAZA.LANLEBEX.Cockpit.Services
{
    public class DatabaseConstants
    {
        public const string DATABASE_NAME = "ObCockpit";
        public const int DATABASE_VERSION = 1;
    }
}
