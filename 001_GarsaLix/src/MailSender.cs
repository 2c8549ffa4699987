/*
 * Declares a static sendMail method taking sender, recipient, subject and body.
 */
using System.Net.Mail;

namespace GarsaLix
{
    public class MailSender
    {
        public static void sendMail(string from, string to, string subject, string body)
        {
        }
    }
}
