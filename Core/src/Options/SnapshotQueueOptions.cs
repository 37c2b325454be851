/*
 * Timeout settings, in minutes, for the section named by SECTION_NAME.
 */
using System.ComponentModel.DataAnnotations;

namespace Core.Options;

public class SnapshotQueueOptions
{
	private const int MIN_ABSOLUTE_TIMEOUT = 10;
	private const int MAX_ABSOLUTE_TIMEOUT = 60;
	private const int MIN_SLIDING_TIMEOUT = 1;
	private const int MAX_SLIDING_TIMEOUT = 30;
	private const int DEFAULT_ABSOLUTE_TIMEOUT = 30;
	private const int DEFAULT_SLIDING_TIMEOUT = 5;

	public const string SECTION_NAME = "SnapshotQueueOptions";

	/// <summary>
	/// Validation accepts 10 to 60 inclusive. The default of 30 lies inside that range, as does the
	/// sliding default of 5 within 1 to 30.
	/// </summary>
	[Range(MIN_ABSOLUTE_TIMEOUT, MAX_ABSOLUTE_TIMEOUT)]
	public int AbsoluteTimeoutMinutes { get; set; } = DEFAULT_ABSOLUTE_TIMEOUT;

	[Range(MIN_SLIDING_TIMEOUT, MAX_SLIDING_TIMEOUT)]
	public int SlidingTimeoutMinutes { get; set; } = DEFAULT_SLIDING_TIMEOUT;
}
