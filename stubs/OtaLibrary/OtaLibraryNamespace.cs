// Stand-in for the OTA library (not served), second spelling of its namespace: the files that use the
// library write it as Weltavia.OTA.Library and as Geberit.OTA.Library. Its types stand once, in
// Weltavia.OTA.Library; this class only makes Geberit.OTA.Library a namespace, and the projects that
// use the library import Weltavia.OTA.Library for all their files (<Using Include="Weltavia.OTA.Library" />
// in their project file), so both spellings reach the same types.
namespace Geberit.OTA.Library
{
    public static class OtaLibraryNamespace
    {
    }
}
