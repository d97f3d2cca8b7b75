// Stand-in for the OTA library (not served), second spelling of its namespace: the files that use the
// library write its namespace in two ways. Its types stand once, in Weltavia.OTA.Library; this class only
// makes the other spelling a namespace, and the projects that use the library import Weltavia.OTA.Library
// for all their files (<Using Include="Weltavia.OTA.Library" /> in their project file), so both spellings
// reach the same types.
namespace Geberit.OTA.Library
{
    public static class OtaLibraryNamespace
    {
    }
}
