using SQLite;

namespace PELBEDOR.Core.Portable.Models.Entities
{
    public class SessionData
    {
        /// <summary>
        /// The id of the user (LoginData.Id) the session belongs to.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        /// <summary>
        /// Indexes of the picker entries chosen for length and weight units.
        /// </summary>
        public int LengthUnitIndex { get; set; }
        public int WeightUnitIndex { get; set; }
        public bool AppUnitsSettingAlreadySelected { get; set; }
    }
}
