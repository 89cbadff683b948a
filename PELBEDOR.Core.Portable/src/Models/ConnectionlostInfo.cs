/*
 * Carries one flag saying whether to show a lost-connection error; it defaults to true.
 */
namespace PELBEDOR.Core.Portable.Models
{
    public class ConnectionlostInfo
    {
        public bool ShowError { get; set; } = true;
    }
}
