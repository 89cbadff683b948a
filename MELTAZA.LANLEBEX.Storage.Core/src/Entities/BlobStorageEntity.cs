using SQLite;

namespace MELTAZA.LANLEBEX.Storage.Core.Entities
{
    /// <summary>
	/// Utility entity to store blob data as key and value
	/// </summary>
    public class BlobStorageEntity
    {
        /// <summary>
        /// Unique key for the object
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; }

        /// <summary>
        /// Generic object saved as string
        /// </summary>
        [NotNull]
        public string Blob { get; set; }

        /// <summary>
        /// Determines if this blob should be deleted on user session logout
        /// </summary>
        public bool HasSessionLifetime { get; set; }
    }
}
