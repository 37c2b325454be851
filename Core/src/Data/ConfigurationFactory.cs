using Ardalis.GuardClauses;
using Autofac;

namespace Core.Data
{
    /// <summary>
    /// Responsible for creating instances of configuration objects.
    /// </summary>
    public class ConfigurationFactory : IConfigurationFactory
    {
        private readonly ILifetimeScope m_scope;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="scope"></param>
        public ConfigurationFactory(ILifetimeScope scope)
        {
            Guard.Against.Null(scope, nameof(scope));

            m_scope = scope;
        }

        /// <summary>
        /// Creates a configuration object.
        /// </summary>
        /// <returns></returns>
        public IConfiguration Create(IConfigurationSettings settings)
        {
            Guard.Against.Null(settings, nameof(settings));

            // The parameter name must match the constructor parameter "settings" of Configuration,
            // or the value passed here will not be used for it.
            return m_scope.Resolve<IConfiguration>(
                new NamedParameter("settings", settings)
            );
        }
    }
}
