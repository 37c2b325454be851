using System.Threading;
using System.Threading.Tasks;

namespace Core.Licensing
{
  /// <summary>
  /// A license manager.
  /// </summary>
  public interface ILicenseManager
  {
    #region Public Members

    /// <summary>
    /// Gets the device identifier.
    /// </summary>
    string DeviceId { get; }

    /// <summary>
    /// Gets the license.
    /// </summary>
    License License { get; }

    Task InitAsync(CancellationToken token = default);

    /// <summary>
    /// Gets a value indicating whether the specified feature is licensed.
    /// </summary>
    /// <param name="feature">The feature to check.</param>
    /// <returns><see langword="true"/> if the feature is licensed,
    /// otherwise <see langword="false"/>.</returns>
    bool IsFeatureLicensed(string feature);

    /// <summary>
    /// Gets a value indicating whether the application is running in trial mode.
    /// </summary>
    /// <returns><see langword="true"/> if the application is in trial mode,
    /// otherwise <see langword="false"/>.</returns>
    bool IsTrialMode();

    #endregion
  }
}
