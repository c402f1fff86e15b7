/*
 * Builds two report tables from ticket records. Each method opens its own entity context and runs
 * one filtered ticket query in the database. It also loads whole lookup tables into memory, then
 * resolves names for each ticket by searching those lists. Each method fills one DataRow per
 * ticket, setting columns by position, and appends the signer name, signer description, place name
 * and date range to every row. The filled table is returned typed as object.
 */
using Dorrabex.EvneNo.Web.Models;
using static Dorrabex.EvneNo.Web.Models.ReportSet;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {
        /// <summary>
        /// Lists the finished tickets of one customer whose PrintTime falls in the range, with both
        /// ends inclusive.
        /// </summary>
        private object CustomerBasedReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription, int CustomerID)
        {
            CustomerBasedReportDataTable CustomerBasedReport = new CustomerBasedReportDataTable();
            using (var ctx = new EvneNoEntities())
            {
                // Only tickets with an EndTime are taken, so the EndTime.Value read below always
                // has a value.
                var Tickets = ctx.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.CustomerID == CustomerID && x.EndTime != null).ToList();
                // The customer is fetched once by key, and its fields are copied into every row.
                var Customer = ctx.qmCustomer.Find(CustomerID);
                var Services = ctx.qmService.ToList();
                var Segments = ctx.qmSegment.ToList();
                var Terminals = ctx.qmTerminal.ToList();
                var Users = ctx.qmUser.ToList();

                foreach (var ticket in Tickets)
                {
                    DataRow row = CustomerBasedReport.NewRow();
                    row[0] = Customer.Name + " " + Customer.Surname;
                    row[1] = Customer.DeviceToken != null ? "Phone Verified." : "No Phone.";
                    row[2] = Customer.DeviceToken2 != null ? "Tablet Verified." : "No Tablet.";
                    row[3] = Customer.GeneralNote;
                    row[4] = Customer.EMail;
                    row[5] = Customer.Phone;
                    row[6] = Customer.UniqueID;
                    row[7] = Customer.Address;
                    row[8] = Customer.Country;
                    // Repeats the total ticket count on each row, so three matching tickets give
                    // three rows that each show 3.
                    row[9] = Tickets.Count;
                    row[10] = ticket.TicketPrefix + " " + ticket.TicketNumber.ToString();
                    row[11] = Services.Where(x => x.ServiceID == ticket.ServiceID).FirstOrDefault().ServiceName;
                    row[12] = Segments.Where(x => x.SegmentID == ticket.SegmentID).FirstOrDefault().SegmentName;
                    // Terminal and called user show "n/a" when the ticket holds no id; otherwise
                    // they show the name of the first matching entry in the preloaded list.
                    row[13] = ticket.CalledTerminalID.HasValue ? Terminals.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault().TerminalName : "n/a";
                    row[14] = ticket.CalledUserID.HasValue ? Users.Where(x => x.UserID == ticket.CalledUserID).FirstOrDefault().FullName : "n/a";
                    row[15] = ticket.PrintTime.ToShortDateString();
                    row[16] = ticket.PrintTime.ToShortTimeString();
                    row[17] = ticket.CallingTime.Value.ToShortTimeString();
                    row[18] = ticket.EndTime.Value.ToShortTimeString();
                    row[19] = ticket.NoShow == true ? "Yes" : "No";
                    row[20] = ticket.TicketNote;
                    row[21] = ticket.AutoTransferRuleID.HasValue ? "Yes" : "No";
                    row[22] = ticket.AppointmentID.HasValue ? "Yes" : "No";
                    // The null-conditional means a reserved user id with no matching user also
                    // yields "n/a".
                    row[23] = Users.Where(x => x.UserID == ticket.ReservedUserID).FirstOrDefault()?.FullName ?? "n/a";
                    row[24] = SignUser;
                    row[25] = SignDescription;
                    // The place name comes from the first config row and is queried once per
                    // ticket, inside the loop.
                    row[26] = ctx.qmConfig.FirstOrDefault().PlaceName.ToString();
                    // The period is written as both dates in short form, for example "1/5/2024 -
                    // 1/31/2024" under an en-US culture.
                    row[27] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();

                    CustomerBasedReport.Rows.Add(row);
                }
            }
            return CustomerBasedReport;
        }
        /// <summary>
        /// Lists every ticket, for all customers, printed in the inclusive range that is linked to
        /// an appointment and has been called.
        /// </summary>
        private object AppointmentReport(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription)
        {
            AppointmentReportDataTable AppointmentReport = new AppointmentReportDataTable();
            using (var ctx = new EvneNoEntities())
            {
                var Branchs = ctx.qmBranch.ToList();
                var Users = ctx.qmUser.ToList();
                var Terminals = ctx.qmTerminal.ToList();
                // Requiring CallingTime ensures that each listed ticket has been called.
                var Tickets = ctx.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate && x.AppointmentID != null && x.CallingTime != null).ToList();
                var Appointments = ctx.qmAppointment.ToList();
                var Customers = ctx.qmCustomer.ToList();

                foreach (var ticket in Tickets)
                {

                    DataRow row = AppointmentReport.NewRow();
                    // The customer is resolved per ticket from the preloaded list, since tickets
                    // here can belong to different customers.
                    var Customer = Customers.Where(x => x.CustomerID == ticket.CustomerID).FirstOrDefault();
                    row[0] = Appointments.Where(x => x.AppointmentID == ticket.AppointmentID).FirstOrDefault().ApointmentName;
                    row[1] = ticket.TicketPrefix + " " + ticket.TicketNumber.ToString();
                    row[2] = Branchs.Where(x => x.BranchID == ticket.BranchID).FirstOrDefault().BranchName;
                    row[3] = Customer.Name + " " + Customer.Surname;
                    row[4] = Terminals.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault().TerminalName;
                    row[5] = Users.Where(x => x.UserID == ticket.CalledUserID).FirstOrDefault().FullName;
                    row[6] = ticket.PrintTime.ToShortDateString();
                    row[7] = ticket.PrintTime.ToShortTimeString();
                    row[8] = ticket.TicketNote;
                    // Holds the name of the user whose id is stored in the session under
                    // "MagicUser"; it is the same value on every row.
                    row[9] = Users.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;
                    row[10] = SignUser;
                    row[11] = SignDescription;
                    // As in the customer report, the place name is read from the first config row
                    // once per ticket.
                    row[12] = ctx.qmConfig.FirstOrDefault().PlaceName.ToString();
                    row[13] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();

                    AppointmentReport.Rows.Add(row);
                }
            }
            // The table is returned whether it is filled or empty; when no ticket matches, it has
            // no rows.
            return AppointmentReport;
        }
    }
}
