/*
 * Contract for an awaitable message dialog; negativeButton is optional and defaults to null.
 */
using System.Threading.Tasks;

namespace NativeServices.Abstractions.Services
{
    public interface IDialogService
    {
        Task<bool> ShowMessage(string title, string message, string positiveButton, string negativeButton = null);
    }
}
