/*
 * A stored key and value pair of the app's settings; Key is unique, Id is set by the database.
 */
using SQLite;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Entities
{
    public class Setting
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Unique]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
