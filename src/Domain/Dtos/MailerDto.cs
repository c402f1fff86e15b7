/*
 * Emails a customer their account credentials through SMTP, using the first qmConfig row for the
 * server, port, account and sender. A fixed default replaces any of those settings that is null. A
 * CustomerID of 0 selects the welcome text, which gives the email address as the username along
 * with the password. Any other ID sends only the password. A send failure is written to the
 * console and rethrown to the caller.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace Dorrabex.EvneNo.Web.Domain.Dtos
{
    public static class MailerDto
    {
        public static void MailSenderYandex(CustomerViewModel viewModel)
        {
            EvneNoEntities databaseContext = new EvneNoEntities();
            qmConfig config = databaseContext.qmConfig.FirstOrDefault();

            // The login account and the From address both come from MailAddress, so they always
            // match.
            string mailPassword = (config.MailPassword != null) ? config.MailPassword : "<MAIL_PASSWORD>";
            string mailAccount = (config.MailAddress != null) ? config.MailAddress : "mailer@mailer.example";

            string from = (config.MailAddress != null) ? config.MailAddress : "mailer@mailer.example";
            // A null customer email becomes an empty string, and the MailMessage constructor
            // rejects an empty recipient with an ArgumentException.
            string to = (viewModel.Customer.EMail != null) ? viewModel.Customer.EMail : "";

            using (SmtpClient smtp = new SmtpClient((config.MailServer != null) ? config.MailServer : "smtp.yandex.com.tr")
            {
                DeliveryMethod = SmtpDeliveryMethod.Network
            })
            {
                // For example, a null MailPort gives 587, and a stored 465 gives 465.
                smtp.Port = (config.MailPort.HasValue) ? Convert.ToInt32(config.MailPort) : 587;
                smtp.UseDefaultCredentials = false;
                smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(mailAccount, mailPassword);
                // This check only decides which message text is sent. Server, credentials and
                // recipient are the same in both branches.
                if (viewModel.Customer.CustomerID == 0)
                {
                    MailMessage message = new MailMessage(from, to)
                    {
                        Subject = "Evneno User Information",
                        Body = "Welcome to Evneno system. Here's your personal information. Username : " + viewModel.Customer.EMail + ", Password : " + viewModel.Customer.Password
                    };
                    try
                    {
                        smtp.Send(message);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        // A bare throw keeps the original stack trace for the caller.
                        throw;
                    }
                }
                else
                {
                    MailMessage message = new MailMessage(from, to)
                    {
                        Subject = "Evneno User Information",
                        Body = "You can find your password. Password : " + viewModel.Customer.Password
                    };
                    try
                    {
                        smtp.Send(message);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        throw;
                    }
                }
            }
        }
    }
}
