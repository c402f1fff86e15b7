/*
 * Tests the customer controller: saving with each password option, refusing a duplicate UniqueID,
 * deleting, and generating and updating passwords. MailServer starts a local SMTP process for the
 * e-mail case. The test points the first qmConfig row at that process, posts a save, and then
 * reads the stored mail from the Maildir. Every test reads rows back through a fresh
 * EvneNoEntities context after the request.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Enums;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// A real SMTP server on 127.0.0.1 for one test: Debian's aiosmtpd (python3-aiosmtpd) run by
    /// SmtpServer.py with STARTTLS on a certificate made here, AUTH of one account, mail kept in a Maildir.
    /// </summary>
    public sealed class MailServer : IDisposable
    {
        /// <summary>
        /// The one account the script accepts for AUTH; the mail test writes both values into
        /// qmConfig as the program's sender.
        /// </summary>
        public const string Account = "mailer@evneno.test";
        public const string Password = "mail-secret";
        /// <summary>
        /// A fresh temporary directory per instance holds the key, the certificate and the Maildir;
        /// Dispose deletes it.
        /// </summary>
        private readonly string dir;
        private readonly Process process;

        public int Port { get; private set; }
        /// <summary>
        /// The DER copy of the server's certificate, kept so the test's validation callback can
        /// compare hashes with what the server presents.
        /// </summary>
        public X509Certificate2 Certificate { get; private set; }

        public MailServer()
        {
            // The "N" format gives 32 hex digits without hyphens, so each instance gets its own
            // directory.
            dir = Path.Combine(Path.GetTempPath(), "evneno-mail", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Exec("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=127.0.0.1 -days 1");
            // The PEM files go to the script, while this DER copy is what X509Certificate2 is
            // loaded from below.
            Exec("openssl", "x509 -in cert.pem -outform der -out cert.der");
            Certificate = new X509Certificate2(Path.Combine(dir, "cert.der"));
            // Binding to port 0 lets the system choose a free port. The port is read, then the
            // listener is stopped so the script can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The script is found relative to the parent of AppHost.WebRoot.
            string script = Path.Combine(AppHost.WebRoot, "..", "tests", "Dorrabex.EvneNo.Web.Tests", "SmtpServer.py");
            // Arguments are the port, the Maildir name "mail", the certificate, the key, the
            // account and the password. Relative paths resolve in dir.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-W ignore::DeprecationWarning \"" + script + "\" " + Port + " mail cert.pem key.pem " + Account + " " + Password)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the script prints its first line. Any other line, or end of stream
            // (null), counts as a failed start.
            if (process.StandardOutput.ReadLine() != "ready")
                throw new InvalidOperationException("The mail server did not start (python3-aiosmtpd installed?)");
        }

        /// <summary>
        /// Runs a tool in dir and reads all of stderr before waiting, so a full pipe cannot stall
        /// the child. A nonzero exit throws with the stderr text.
        /// </summary>
        private void Exec(string file, string arguments)
        {
            using (var run = Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = run.StandardError.ReadToEnd();
                run.WaitForExit();
                if (run.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + arguments + ": " + error);
            }
        }

        /// <summary>The text of the first mail the server stored, or null after a few seconds.</summary>
        public string WaitForMail()
        {
            // Maildir delivery puts each new message as a file under mail/new.
            string box = Path.Combine(dir, "mail", "new");
            // 50 tries with 100 ms sleeps gives about 5 seconds before null is returned.
            for (int i = 0; i < 50; i++)
            {
                if (Directory.Exists(box) && Directory.GetFiles(box).Length > 0)
                    return File.ReadAllText(Directory.GetFiles(box)[0]);
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// The process is killed only if still running, then awaited and disposed before its
        /// directory is removed recursively.
        /// </summary>
        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            process.Dispose();
            Directory.Delete(dir, true);
        }
    }

    public class CustomerTests : WebTest
    {
        /// <summary>
        /// Checks that the Email option makes Save generate a password, store it and mail it
        /// through the configured server. With the server gone, the save must fail and leave no
        /// customer row.
        /// </summary>
        [Fact]
        public void SaveWithTheEmailOptionMailsTheGeneratedPasswordThroughTheConfiguredServer()
        {
            Run(() =>
            {
                // The server lives only inside this block; the second half of the test runs after
                // Dispose has killed it.
                using (var mail = new MailServer())
                {
                    using (var db = new EvneNoEntities())
                    {
                        // The first configuration row is the one pointed at the local server.
                        var config = db.qmConfig.First();
                        config.MailServer = "127.0.0.1";
                        config.MailPort = mail.Port;
                        config.MailAddress = MailServer.Account;
                        config.MailPassword = MailServer.Password;
                        db.SaveChanges();
                    }
                    // The program trusts the mail server's certificate as the machine does; this one is made for the test.
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        certificate != null && certificate.GetCertHashString() == mail.Certificate.GetCertHashString();
                    // The validation callback is process-wide, so the finally block resets it to
                    // null even when the post throws.
                    try
                    {
                        var model = new CustomerViewModel
                        {
                            PasswordOption = PasswordOption.Email,
                            Customer = new qmCustomer { UniqueID = "MAIL-1", Name = "Ayse", Surname = "Mailer", EMail = "ayse@customer.test" }
                        };
                        var form = Site.Form("Customer.CustomerID", "0", "Customer.UniqueID", "MAIL-1", "Customer.Name", "Ayse", "Customer.Surname", "Mailer",
                            "Customer.EMail", "ayse@customer.test", "PasswordOption", "Email");
                        // The model carries no password; a redirect to /Customer marks a
                        // successful save.
                        var page = Site.Post<CustomerController>(c => c.Save(model), "/Customer/Save", form);
                        Assert.Equal("/Customer", page.Redirect);
                    }
                    finally
                    {
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    }
                    string password;
                    using (var db = new EvneNoEntities())
                    {
                        // Save generated the password itself: 8 letters or digits.
                        password = db.qmCustomer.Single(c => c.UniqueID == "MAIL-1").Password;
                        Assert.Matches("^[A-Za-z0-9]{8}$", password);
                    }
                    // Null here means no mail arrived within about 5 seconds.
                    string text = mail.WaitForMail();
                    Assert.NotNull(text);
                    Assert.Contains("From: " + MailServer.Account, text);
                    Assert.Contains("To: ayse@customer.test", text);
                    Assert.Contains("Subject: Evneno User Information", text);
                    // The mail uses the customer's e-mail as the username and carries the same
                    // password that was stored.
                    Assert.Contains("Username : ayse@customer.test, Password : " + password, text);
                }
                // With the mail server down the save fails and keeps no customer whose password never arrived.
                var unsent = new CustomerViewModel { PasswordOption = PasswordOption.Email, Customer = new qmCustomer { UniqueID = "MAIL-2", Name = "Can", EMail = "can@customer.test" } };
                // Only PasswordOption is posted as form data, and nothing listens on the port now,
                // so the SmtpException must come out of the post. ThrowsAny also accepts derived
                // exception types.
                Assert.ThrowsAny<System.Net.Mail.SmtpException>(() => Site.Post<CustomerController>(c => c.Save(unsent), "/Customer/Save", Site.Form("PasswordOption", "Email")));
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmCustomer.Any(c => c.UniqueID == "MAIL-2"));
            });
        }

        /// <summary>
        /// Checks that the Temporary option stores the typed password, writes an INSERT log, and
        /// that a later edit with Select keeps that password while changing other fields.
        /// </summary>
        [Fact]
        public void SaveKeepsATemporaryPasswordAndThenEditsTheCustomer()
        {
            Run(() =>
            {
                // The create form must render the UniqueID input.
                Assert.Contains("name=\"Customer.UniqueID\"", Site.Get<CustomerController>(c => c.CreateCustomer(), "/Customer/CreateCustomer").Body);
                var model = new CustomerViewModel
                {
                    PasswordOption = PasswordOption.Temporary,
                    Customer = new qmCustomer { UniqueID = "TEMP-1", Name = "Kemal", Surname = "Temp", Password = "typed-1" }
                };
                var form = Site.Form("Customer.CustomerID", "0", "Customer.UniqueID", "TEMP-1", "Customer.Name", "Kemal", "Customer.Surname", "Temp",
                    "Customer.Password", "typed-1", "PasswordOption", "Temporary");
                Assert.Equal("/Customer", Site.Post<CustomerController>(c => c.Save(model), "/Customer/Save", form).Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmCustomer.Single(c => c.UniqueID == "TEMP-1");
                    id = row.CustomerID;
                    Assert.Equal("typed-1", row.Password);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmCustomer" && log.Action == "INSERT");
                }
                Assert.Contains("<td>Kemal</td>", Site.Get<CustomerController>(c => c.Index(), "/Customer/Index").Body);
                // The id goes in the query string as "id=".
                var page = Site.Get<CustomerController>(c => c.EditCustomer(id), "/Customer/EditCustomer", "id=" + id);
                // The edit form carries UniqueIDHash holding the plain UniqueID "TEMP-1", and the
                // edit post sends the same value back.
                Assert.Contains("name=\"UniqueIDHash\" value=\"TEMP-1\"", page.Body);
                Assert.Contains("name=\"Customer.Name\" value=\"Kemal\"", page.Body);

                // An edit is marked by a nonzero CustomerID together with UniqueIDHash; Select
                // posts the existing password unchanged.
                var edited = new CustomerViewModel
                {
                    UniqueIDHash = "TEMP-1",
                    PasswordOption = PasswordOption.Select,
                    Customer = new qmCustomer { CustomerID = id, UniqueID = "TEMP-1", Name = "Kemal", Surname = "Edited", Password = "typed-1" }
                };
                form = Site.Form("Customer.CustomerID", id.ToString(), "UniqueIDHash", "TEMP-1", "Customer.UniqueID", "TEMP-1", "Customer.Name", "Kemal",
                    "Customer.Surname", "Edited", "Customer.Password", "typed-1", "PasswordOption", "Select");
                Assert.Equal("/Customer", Site.Post<CustomerController>(c => c.Save(edited), "/Customer/Save", form).Redirect);
                using (var db = new EvneNoEntities())
                {
                    var row = db.qmCustomer.Find(id);
                    Assert.Equal("Edited", row.Surname);
                    Assert.Equal("typed-1", row.Password);
                }
            });
        }

        /// <summary>
        /// Checks that saving a new customer whose UniqueID already exists re-renders the form with
        /// a message and a link to the existing customer, and adds no second row.
        /// </summary>
        [Fact]
        public void SaveOfAKnownUniqueIdShowsTheFormWithALinkToTheCustomer()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    // The first customer is stored directly through the context, not through Save.
                    var known = new qmCustomer { UniqueID = "DUP-1", Name = "Known", Surname = "Customer", Password = "x" };
                    db.qmCustomer.Add(known);
                    db.SaveChanges();
                    id = known.CustomerID;
                }
                var model = new CustomerViewModel
                {
                    PasswordOption = PasswordOption.Temporary,
                    Customer = new qmCustomer { UniqueID = "DUP-1", Name = "Second", Password = "y" }
                };
                var form = Site.Form("Customer.CustomerID", "0", "Customer.UniqueID", "DUP-1", "Customer.Name", "Second", "Customer.Password", "y", "PasswordOption", "Temporary");
                var page = Site.Post<CustomerController>(c => c.Save(model), "/Customer/Save", form);
                // No redirect means the form was shown again instead of saved.
                Assert.Null(page.Redirect);
                Assert.Contains("This customer has added system before.", page.Body);
                // The link points at EditCustomer with the known id, and its text is the name and
                // surname joined by a space: "Known Customer".
                Assert.Contains("href=\"/Customer/EditCustomer/" + id + "\">Known Customer</a>", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal(1, db.qmCustomer.Count(c => c.UniqueID == "DUP-1"));
            });
        }

        /// <summary>
        /// Checks that DeleteCustomer removes the customer, keeps its ticket with CustomerID
        /// cleared, and logs a DELETE.
        /// </summary>
        [Fact]
        public void DeleteCustomerRemovesItAndUnlinksItsTickets()
        {
            Run(() =>
            {
                int id, ticketId;
                using (var db = new EvneNoEntities())
                {
                    var customer = new qmCustomer { UniqueID = "DEL-1", Name = "Leaving" };
                    db.qmCustomer.Add(customer);
                    db.SaveChanges();
                    id = customer.CustomerID;
                    var ticket = new qmTicket { CustomerID = id, TicketNumber = 41, PrintTime = DateTime.Now };
                    db.qmTicket.Add(ticket);
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                }
                // The Index page's delete form must post to DeleteCustomer with the anti-forgery
                // token as its first input.
                Assert.Matches("method=\"post\" action=\"/Customer/DeleteCustomer\"[^>]*>\\s*<input name=\"__RequestVerificationToken\"",
                    Site.Get<CustomerController>(c => c.Index(), "/Customer/Index").Body);
                var page = Site.Post<CustomerController>(c => c.DeleteCustomer(id), "/Customer/DeleteCustomer", Site.Form("id", id.ToString()));
                // The action answers with the body "0".
                Assert.Equal("0", page.Body);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmCustomer.Find(id));
                    // The ticket row survives, with its CustomerID set to null.
                    Assert.Null(db.qmTicket.Find(ticketId).CustomerID);
                    Assert.Contains(db.qmLog.ToList(), log => log.TableName == "qmCustomer" && log.Action == "DELETE");
                }
            });
        }

        /// <summary>
        /// Checks that a password from GeneratePassword, posted to UpdatePassword, becomes the
        /// customer's stored password.
        /// </summary>
        [Fact]
        public void GeneratedPasswordIsWrittenByUpdatePassword()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    var customer = new qmCustomer { UniqueID = "PWD-1", Name = "Forgetful", Password = "old" };
                    db.qmCustomer.Add(customer);
                    db.SaveChanges();
                    id = customer.CustomerID;
                }
                string body = Site.Get<CustomerController>(c => c.GeneratePassword(), "/Customer/GeneratePassword").Body;
                // The body is a quoted string of 8 letters or digits; Trim strips the quotes.
                Assert.Matches("^\"[A-Za-z0-9]{8}\"$", body);
                string generated = body.Trim('"');

                var model = new CustomerViewModel { Customer = new qmCustomer { CustomerID = id, Password = generated } };
                var form = Site.Form("Customer.CustomerID", id.ToString(), "Customer.Password", generated);
                // UpdatePassword is called as a statement and the lambda returns null; an empty
                // body is expected.
                var page = Site.Post<CustomerController>(c => { c.UpdatePassword(model); return null; }, "/Customer/UpdatePassword", form);
                Assert.Equal("", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal(generated, db.qmCustomer.Find(id).Password);
            });
        }
    }
}
