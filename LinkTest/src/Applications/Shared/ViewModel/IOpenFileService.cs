/*
 * Contract for picking a file to open; Show returns a string.
 */
namespace Applications.Shared.ViewModel
{
    public interface IOpenFileService
    {
        string Show(string filename, string directory, string filter);
    }
}
