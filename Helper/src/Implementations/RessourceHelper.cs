/*
 * Finds a resource embedded in an assembly by the end of its manifest name and returns it as an
 * open stream or as its whole text. Both public methods use the same lookup, which needs exactly
 * one matching name, so an absent or ambiguous name throws before any stream is opened.
 */
using Helper.Interfaces;
using System.IO;
using System;
using System.Linq;
using System.Reflection;

namespace Helper.Implementations
{
    public class RessourceHelper : IRessourceHelper
    {
        public string GetEmbeddedResourceAsString(Assembly assembly, string resourceFileName)
        {
            string resourceData = null;
            // The stream is disposed when this block ends, so the text has been read in full by
            // then.
            using (var resourceStream = GetEmbeddedResourceStream(assembly, resourceFileName))
            {
                resourceData = new StreamReader(resourceStream).ReadToEnd();
            }

            return resourceData;
        }

        public Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            string path = GetEmbeddedResourceFilePath(assembly, resourceFileName);
            return assembly.GetManifestResourceStream(path);
        }

        private string GetEmbeddedResourceFilePath(Assembly assembly, string resourceFileName)
        {
            // Matching is by suffix and ignores case under the current culture, so "data.zip"
            // matches "App.Resources.Data.zip".
            var resourceFilePaths = assembly
                .GetManifestResourceNames()
                .Where(x => x.EndsWith(resourceFileName, StringComparison.CurrentCultureIgnoreCase))
                .ToArray();
            if (!resourceFilePaths.Any())
            {
                throw new Exception(string.Format("Resource ending with {0} not found.", resourceFileName));
            }

            if (resourceFilePaths.Count() > 1)
            {
                // The message lists each matching name on its own line, so the caller can pass a
                // longer suffix that is unique.
                throw new Exception(string.Format("Multiple resources ending with {0} found: {1}{2}",
                    resourceFileName, Environment.NewLine, string.Join(Environment.NewLine, resourceFilePaths)));
            }

            return resourceFilePaths.Single();
        }
    }
}
