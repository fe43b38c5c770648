/*
 * Reads a text resource embedded in this assembly, looked up by its full manifest name, and
 * returns its whole content, or null when no resource has that name; disposing the reader also
 * closes the resource stream.
 */
using System.Reflection;
using System.IO;

namespace MAMP.Utility
{
    public class ResourceManager
    {
        public ResourceManager()
        {}

        


        public static string GetResourceText(string resourceName)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

            if (stream == null)
                return null;

            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
