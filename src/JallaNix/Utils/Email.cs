/*
 * Sends an HTML email through SmtpClient to a list of recipients, with an optional file
 * attachment. On failure it returns false with the exception message instead of throwing. The
 * one-address overload wraps its address in a list and passes no attachment. No host, port or
 * sender is set here, so SmtpClient and MailMessage use their configured defaults.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace JallaNix.Utils
{
    public static class Email
    {
        public static bool send(string subject, string body, string to, out string erro)
        {
            return send(subject, body, null, new List<string> { to }, out erro);
        }

        public static bool send(string subject, string body, string attachmentPath, List<string> emails, out string message)
        {
            message = string.Empty;
            // Any error lands in the catch: a null or empty recipient list, a malformed address, a
            // missing attachment file or an SMTP failure.
            try
            {
                using (MailMessage mail = new MailMessage())
                using (SmtpClient smtp = new SmtpClient())
                {
                    foreach (string email in emails)
                    {
                        mail.To.Add(email);
                    }
                    mail.Subject = subject;
                    mail.Body = body;
                    mail.IsBodyHtml = true;
                    if (attachmentPath != null)
                    {
                        mail.Attachments.Add(new Attachment(attachmentPath));
                    }
                    smtp.Send(mail);
                }
                return true;
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }
    }
}
