/*
 * Settings bound from the configuration section named by SECTION_NAME; the string properties are
 * declared non-null but hold null until configuration fills them.
 */
namespace Core.Options;

/// <summary>
/// Class EmailOptions.
/// </summary>
public class EmailOptions
{
	public const string SECTION_NAME = "EmailOptions";

	public bool Enabled { get; set; }
	public bool EnableSsl { get; set; }
	public string FromAddress { get; set; } = null!;
	public int MailPort { get; set; }
	public string MailServer { get; set; } = null!;
	public string Password { get; set; } = null!;
	public string SenderName { get; set; } = null!;
	public string UserName { get; set; } = null!;
}
