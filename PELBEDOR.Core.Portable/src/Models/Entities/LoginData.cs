/*
 * SQLite row storing a user name and a password, which may not be null, plus an UnlockPinResult
 * priority.
 */
using SQLite;
using Security.Data;

namespace PELBEDOR.Core.Portable.Models.Entities
{
    public class LoginData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserName { get; set; }

        [NotNull]
        public string Password { get; set; }
        public UnlockPinResult Priority { get; set; }
    }
}
