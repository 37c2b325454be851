using System.Threading;
using System.Threading.Tasks;

namespace Core.Licensing
{
  /// <summary>
  /// A license file reader.
  /// </summary>
  public interface ILicenseFile
  {
    /// <summary>
    /// A null result means no licence text was read.
    /// </summary>
    Task<string?> ReadAsync(CancellationToken token = default);
  }
}
