using System.Threading;
using System.Threading.Tasks;
using Data;

namespace Core.Licensing
{
    /// <summary>
    /// Responsible for managing device identifiers.
    /// </summary>
    public class ConfigurationDeviceManager : IDeviceManager
    {
        /// <summary>
        /// Characters per space-separated group when the key is displayed.
        /// </summary>
        private const int GROUPING_SIZE = 4;
        /// <summary>
        /// Length of a newly generated device key.
        /// </summary>
        private const int KEY_SIZE = 16;
        private readonly Data.IConfiguration m_configuration;
        private readonly IGroupingTextFormatter m_formatter;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="formatter"></param>
        public ConfigurationDeviceManager(Data.IConfiguration configuration, IGroupingTextFormatter formatter)
        {
            m_configuration = configuration;
            m_formatter = formatter;
        }

        /// <summary>
        /// Gets the device id.
        /// </summary>
        /// <returns>A string containing the device id.</returns>
        public string GetDeviceId()
        {
            // Blocks synchronously on the configuration read, because this interface member is not
            // async.
            var (_, result) = m_configuration.GetAsync().GetAwaiter().GetResult();
            // Example: a 16 character key "ABCD1234EFGH5678" is shown as "ABCD 1234 EFGH 5678".
            return m_formatter.Format(result.LicenseKey, GROUPING_SIZE);
        }

        /// <summary>
        /// Creates a new device id string.
        /// </summary>
        public async Task CreateAndStoreNewDeviceId(CancellationToken token = default)
        {
            var (_, result) = await m_configuration.GetAsync(token).ConfigureAwait(false);
            // A key is generated only when none is stored, so an existing device id is never
            // replaced.
            if (result.LicenseKey == string.Empty)
            {
                result.LicenseKey = GenerateNewDeviceId(KEY_SIZE);
                await m_configuration.SetAsync(result, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Private. Generates a new device id string.
        /// </summary>
        /// <param name="length">The size of the key.</param>
        /// <returns>The new device id.</returns>
        private static string GenerateNewDeviceId(int length)
        {
            // The digit 0 and the letter O are left out of the alphabet, leaving 9 + 25 = 34
            // possible characters.
            const string numbers = "123456789";
            const string characters = "ABCDEFGHIJKLMNPQRSTUVWXYZ";

            var keyToUse = string.Empty;

            var seed = new System.Random();
            var valuesToUse = string.Concat(numbers, characters);
            for (var i = 0; i < length; i++)
            {
                // The upper bound is exclusive, so any index from 0 to 33 can be picked.
                var index = seed.Next(0, valuesToUse.Length);
                keyToUse += valuesToUse[index];
            }

            return keyToUse;
        }
    }
}
