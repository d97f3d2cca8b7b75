/*
 * Single-method contract that view-model code calls to request exit.
 */
namespace Applications.Shared.ViewModel
{
    public interface IExitService
    {
        void Exit();
    }
}
