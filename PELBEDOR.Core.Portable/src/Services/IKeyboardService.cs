/*
 * Asynchronously hides the on-screen keyboard.
 */
using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IKeyboardService
    {
        Task HideKeyboard();
    }
}
