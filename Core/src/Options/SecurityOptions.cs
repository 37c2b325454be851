/*
 * Holds the Audience, Issuer and Secret values of its section; each is Required, so
 * data-annotation validation rejects a missing value.
 */
using System.ComponentModel.DataAnnotations;

namespace Core.Options;

/// <summary>
/// Class SecurityOptions.
/// </summary>
public class SecurityOptions
{
	public const string SECTION_NAME = "SecurityOptions";

	[Required]
	public string Audience { get; set; } = null!;

	[Required]
	public string Issuer { get; set; } = null!;

	[Required]
	public string Secret { get; set; } = null!;
}
