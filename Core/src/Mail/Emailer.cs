/*
 * Sends an HTML email, optionally with one attachment, through the SMTP server set in
 * EmailOptions. The three-argument overload forwards to the five-argument one with no attachment.
 * The option values are read once in the constructor and used for this instance's whole lifetime.
 * Sending is skipped when email is disabled or no mail server is set, and failures inside the send
 * are logged as warnings rather than rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Core.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Core.Mail
{
    /// <summary>
    /// Responsible for sending emails.
    /// </summary>
    public class Emailer : IEmailer
    {
        private readonly ILogger<Emailer> m_logger;
        private readonly EmailOptions m_options;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="options"></param>
        public Emailer(ILogger<Emailer> logger, IOptionsSnapshot<EmailOptions> options)
        {
            Guard.Against.Null(options, nameof(options));
            Guard.Against.Null(logger, nameof(logger));

            m_logger = logger;
            m_options = options.Value;
        }

        /// <summary>
        /// Sends Async Email.
        /// </summary>
        /// <param name="recipientEmailAddress"></param>
        /// <param name="subject"></param>
        /// <param name="htmlMessage"></param>
        /// <returns></returns>
        public Task SendEmailAsync(string recipientEmailAddress, string subject, string htmlMessage)
        {
            // A null attachment makes the attachment step skip, so the empty name is never used.
            return SendEmailAsync(recipientEmailAddress, subject, htmlMessage, null, string.Empty);
        }

        /// <summary>
        /// Sends Async Email with attachment.
        /// </summary>
        /// <param name="recipientEmailAddress"></param>
        /// <param name="subject"></param>
        /// <param name="htmlMessage"></param>
        /// <param name="attachment"></param>
        /// <param name="attachmentName"></param>
        /// <returns></returns>
        public async Task SendEmailAsync(string recipientEmailAddress, string subject, string htmlMessage, Stream attachment, string attachmentName)
        {
            m_logger.LogInformation("outgoing email: {@Subject}:{@RecipientEmailAddress}", subject, recipientEmailAddress);

            try
            {
                // Both a true Enabled flag and a non-empty MailServer are required; otherwise the
                // method ends after the information log, with no error and no send.
                if (m_options.Enabled && !string.IsNullOrEmpty(m_options.MailServer))
                {
                    using var message = new MailMessage
                    {
                        Subject = subject,
                        From = new MailAddress(m_options.FromAddress, m_options.SenderName),
                        Body = htmlMessage,
                        BodyEncoding = Encoding.UTF8,
                        IsBodyHtml = true
                    };

                    // An address that MailAddress cannot parse throws here, which lands in the
                    // catch below.
                    message.To.Add(new MailAddress(recipientEmailAddress));

                    if (attachment != null)
                    {
                        message.Attachments.Add(new Attachment(attachment, attachmentName));
                    }

                    // Credentials are always set from UserName and Password, even when those
                    // values are empty.
                    using var smtp = new SmtpClient(m_options.MailServer, m_options.MailPort)
                    {
                        EnableSsl = m_options.EnableSsl,
                        Credentials = new NetworkCredential(m_options.UserName, m_options.Password)
                    };

                    await smtp.SendMailAsync(message).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                // The exception is logged as a warning and swallowed, so the returned task
                // completes normally and the caller cannot tell whether the email was sent.
                m_logger.LogWarning(exception, "{@RecipientEmailAddress} {@Subject}", recipientEmailAddress, subject);
            }
        }
    }
}
