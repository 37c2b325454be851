/*
 * Declares an asynchronous contract for sending an HTML email, optionally with one named stream
 * attachment.
 */
using System.IO;
using System.Threading.Tasks;

namespace Core.Mail;

public interface IEmailer
{
    Task SendEmailAsync(string recipientEmailAddress, string subject, string htmlMessage);
    Task SendEmailAsync(string recipientEmailAddress, string subject, string htmlMessage, Stream attachment, string attachmentName);
}
