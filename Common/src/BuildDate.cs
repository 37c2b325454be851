/*
 * Reads the entry assembly's embedded build-date text resource and returns its contents, or an
 * empty string when the resource is absent or reading fails.
 */
using System;
using System.IO;
using System.Reflection;

namespace Common
{
    public class BuildDate : IBuildDate
    {
        /// <summary>
        /// Gets the build date.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetBuildDate()
        {
            var entryAssembly = Assembly.GetEntryAssembly();

            var result = string.Empty;
            // Any exception is swallowed, including one from a null entry assembly, so callers
            // always get a string.
            try
            {
                // Load the build date resource
                var resource = entryAssembly.GetManifestResourceStream($"{entryAssembly.GetName().Name}.Resources.BuildDate.txt");
                // A missing resource also leaves the result empty.
                if (resource != null)
                {
                    using (var reader = new StreamReader(resource))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
