using System;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Common.Data.Extensions;
using Data;
using Microsoft.Extensions.Logging;

namespace Core.Data
{
    /// <summary>
    /// Responsible for the configuration of the application.
    /// </summary>
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// Used to store the default configuration data.
        /// </summary>
        private readonly ConfigurationData m_defaultConfigurationData;

        /// <summary>
        /// The logger used to log events that occur in the configuration module.
        /// </summary>
        private readonly ILogger<Configuration> m_logger;

        /// <summary>
        /// Contains the JSON serializer.
        /// </summary>
        private readonly Converters.ISerializer<ConfigurationData> m_serializer;

        /// <summary>
        /// Repository used to store the configuration data.
        /// </summary>
        private readonly IConfigurationSettings m_settings;

        /// <summary>
        /// Guards the loading and replacement of the cached configuration.
        /// </summary>
        private readonly object m_configurationLock = new();

        /// <summary>
        /// Used to store the configuration data.
        /// </summary>
        private ConfigurationData m_currentConfigurationData;

        /// <summary>
        /// Creates an instance of the Configuration class.
        /// </summary>
        /// <param name="logger">The logger used to log events that occur in the configuration module.</param>
        /// <param name="settings">The repository used to store the configuration data.</param>
        /// <param name="serializer"></param>
        /// <param name="defaultConfigurationData"></param>
        public Configuration(ILogger<Configuration> logger, IConfigurationSettings settings, Converters.ISerializer<ConfigurationData> serializer, ConfigurationData defaultConfigurationData)
        {
            m_logger = Guard.Against.Null(logger, nameof(logger));
            m_settings = Guard.Against.Null(settings, nameof(settings));
            m_serializer = Guard.Against.Null(serializer, nameof(serializer));
            m_defaultConfigurationData = Guard.Against.Null(defaultConfigurationData, nameof(defaultConfigurationData));
        }

        /// <summary>
        /// Responsible for getting the configuration data.
        /// </summary>
        /// <returns>A tuple containing a boolean value indicating success of the operation and the configuration data.</returns>
        public Task<(bool result, ConfigurationData? configurationData)> GetAsync(CancellationToken token = default)
        {
            try
            {
                // After the first successful load, reads come from the cache and do not touch the
                // store again.
                return Task.FromResult((true, TryGet(token)));
            }
            catch (Exception exception)
            {
                m_logger.LogError(exception, "{Message}", exception.Message);
                // On failure callers receive a copy of the defaults, marked as unsuccessful.
                return Task.FromResult((false, m_defaultConfigurationData.DeepCopy()));
            }
        }

        /// <summary>
        /// Responsible for storing the configuration data.
        /// </summary>
        /// <param name="configurationData">The configuration data to store.</param>
        /// <returns>A boolean value indicating the success of the store operation.</returns>
        public async Task<bool> SetAsync(ConfigurationData configurationData, CancellationToken token = default)
        {
            try
            {
                await TrySetAsync(configurationData, token).ConfigureAwait(false);
                return true;
            }
            catch (Exception exception)
            {
                m_logger.LogError(exception, "{Message}", exception.Message);
                // On failure the cached configuration is left unchanged.
                return false;
            }
        }

        /// <summary>
        /// Responsible for the deserialization of configuration data.
        /// </summary>
        /// <param name="configurationSettingData">The configuration data being deserialized.</param>
        /// <returns>The deserialized configuration data.</returns>
        private ConfigurationData GetDeserializedData(string configurationSettingData)
        {
            try
            {
                return m_serializer.Deserialize(configurationSettingData);
            }
            catch (Exception exception)
            {
                m_logger.LogError(exception, "{Message}", exception.Message);
                // Unreadable stored data falls back to a copy of the defaults, and GetAsync still
                // reports success.
                return m_defaultConfigurationData.DeepCopy();
            }
        }

        private ConfigurationData TryGet(CancellationToken token)
        {
            // Checked without the lock, so the cache only needs loading once.
            if (m_currentConfigurationData == null)
            {
                lock (m_configurationLock)
                {
                    // Blocks on the async store call, because GetAsync completes synchronously.
                    var setting = m_settings.LastAsync(token).ConfigureAwait(false).GetAwaiter().GetResult();
                    var configurationData = setting?.Data != null ? GetDeserializedData(setting.Data) : m_defaultConfigurationData.DeepCopy();
                    // The id of the stored row is written onto the returned data, or 0 when
                    // nothing is stored.
                    configurationData.Id = setting?.Id ?? 0;
                    m_currentConfigurationData = configurationData;
                }
            }

            return m_currentConfigurationData;
        }

        private async Task TrySetAsync(ConfigurationData configurationData, CancellationToken token)
        {
            // Serialized before any store call, so a serialization error stops the write before
            // anything changes.
            var data = m_serializer.Serialize(configurationData);
            var setting = await m_settings.LastAsync(token).ConfigureAwait(false);
            // Only the last stored setting is overwritten; a new row is added only when the store
            // is empty.
            if (setting != null)
            {
                setting.Data = data;
                await m_settings.UpdateAsync(setting.Id, setting, token).ConfigureAwait(false);
            }
            else
            {
                var configurationSetting = new ConfigurationSetting() { Data = data };
                await m_settings.AddAsync(configurationSetting, token).ConfigureAwait(false);
                configurationData.Id = configurationSetting.Id;
            }

            // The cache is updated only after the store write succeeds.
            lock (m_configurationLock)
            {
                m_currentConfigurationData = configurationData;
            }
        }
    }
}
