using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Licensing
{
    /// <summary>
    /// Provides access to the node locked license file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LicenseFileReader : ILicenseFile
    {
        private readonly string m_licenseFilePath;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="licenseFilePath"></param>
        public LicenseFileReader(string licenseFilePath)
        {
            m_licenseFilePath = ReplacePathMacros(licenseFilePath);
        }

        /// <summary>
        /// Reads the license file.
        /// </summary>
        /// <returns>The contents of the license file if it exists; otherwise, an empty string.</returns>
        public async Task<string> ReadAsync(CancellationToken token = default)
        {
            // A missing file gives an empty string, which License then rejects as having too few
            // lines.
            if (File.Exists(m_licenseFilePath))
            {
                return await File.ReadAllTextAsync(m_licenseFilePath, token).ConfigureAwait(false);
            }

            return string.Empty;
        }

        /// <summary>
        /// Private. Attempts to return the all users profile path.
        /// </summary>
        /// <returns>The path of the all users profile.</returns>
        private static string GetAllUsersProfilePath()
        {
            var allUsersPath = "";
            try
            {
                // Falls back to an empty string where the platform has no such folder.
                allUsersPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            catch (PlatformNotSupportedException)
            {
            }

            return allUsersPath;
        }

        /// <summary>
        /// Private. Replaces a named macro in a path with the calculated value.
        /// </summary>
        /// <param name="licenseFilePath">The path to replace the macro in.</param>
        /// <returns>A path with the file system value.</returns>
        private static string ReplacePathMacros(string licenseFilePath)
        {
            // Only the exact text %ALLUSERSPROFILE% is replaced; with an empty folder value the
            // path becomes relative.
            var result = licenseFilePath.Replace("%ALLUSERSPROFILE%", GetAllUsersProfilePath());
            return result;
        }
    }
}
