using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using System.Data;
using Microsoft.Reporting.WebForms;
using Dorrabex.EvneNo.Web.Models;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {
        #region "Detailed Ticket Report"
        /// <summary>
        /// Builds one report row per ticket printed in [StartDate, EndDate] at the branches listed
        /// in getBranch, which holds branch IDs as strings. Columns are set by position, so their
        /// order must match the DetailedTicketReport table.
        /// </summary>
        private DataTable DetailedTicketReport(DateTime StartDate, DateTime EndDate, String SignUser, String SignDescription, List<String> getBranch)
        {
            Models.ReportSet.DetailedTicketReportDataTable table = new Models.ReportSet.DetailedTicketReportDataTable();
            using (EvneNoEntities db = new EvneNoEntities())
            {
            
                List<qmTicket> tickets = new List<qmTicket>();
                // Both bounds are inclusive and compare full date-times, so an EndDate at midnight
                // leaves out tickets printed later that day.
                List<qmTicket> ticketsInRange = db.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate).ToList();

                List<qmBranch> branches = new List<qmBranch>();
                for (int i = 0; i < getBranch.Count; i++)
                {
                    int branchId = Convert.ToInt32(getBranch[i]);
                    branches.Add(db.qmBranch.Where(x => x.BranchID == branchId).FirstOrDefault());
                    // Tickets are grouped by the order of getBranch, and a branch ID listed twice
                    // adds its tickets twice.
                    tickets.AddRange(ticketsInRange.Where(x => x.BranchID == branchId).ToList());
                }
                List<qmService> services = db.qmService.ToList();
                List<qmSegment> segments = db.qmSegment.ToList();
                List<qmTerminal> terminals = db.qmTerminal.ToList();
                List<qmUser> users = db.qmUser.ToList();

                foreach (var ticket in tickets)
                {
                    var row = table.NewRow();
                    //Get Count of Service Transfer
                    var countServiceTransfer = db.qmTransferService.Where(x => x.TicketID == ticket.TicketID).Count();
                    var countTransfer = db.qmTransfer.Where(x => x.TicketID == ticket.TicketID).Count();
                    row[0] = ticket.TicketPrefix + " " + ticket.TicketNumber.ToString();
                    row[1] = branches.Where(x => x.BranchID == ticket.BranchID).FirstOrDefault().BranchName;
                    row[2] = services.Where(x => x.ServiceID == ticket.ServiceID).FirstOrDefault().ServiceName;
                    row[3] = segments.Where(x => x.SegmentID == ticket.SegmentID).FirstOrDefault().SegmentName;
                    // A ticket that was never called shows terminal 0 and clerk "n/a".
                    row[4] = ticket.CalledTerminalID == null ? 0 : (object)terminals.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault().TerminalNumber ?? DBNull.Value;
                    row[5] = ticket.CalledUserID == null ? "n/a" : users.Where(x => x.UserID == ticket.CalledUserID).FirstOrDefault().FullName;
                    row[6] = ticket.PrintTime.ToShortDateString();
                    row[7] = ticket.PrintTime.ToShortTimeString();
                    row[8] = ticket.CallingTime == null ? "n/a" : ticket.CallingTime.Value.ToShortTimeString();
                    row[9] = ticket.EndTime == null ? "n/a" : ticket.EndTime.Value.ToShortTimeString();

                    // Waiting time runs from print to call and is 0 while the ticket is uncalled.
                    long wt = ticket.CallingTime != null ? ticket.CallingTime.Value.Ticks - ticket.PrintTime.Ticks : 0;
                    TimeSpan waitingSpan = TimeSpan.FromTicks(wt);
                    // Only the Hours part is used, so days are dropped: a 26-hour wait prints as
                    // "2:0:0". Fields are not zero-padded, so 1 h 5 min 3 s prints as "1:5:3".
                    row[10] = waitingSpan.Hours.ToString() + ":" + waitingSpan.Minutes.ToString() + ":" + waitingSpan.Seconds.ToString();

                    // Processing time needs both the call and end times, otherwise it is 0.
                    long pt = ticket.EndTime == null || ticket.CallingTime == null ? 0 : ticket.EndTime.Value.Ticks - ticket.CallingTime.Value.Ticks;
                    TimeSpan processSpan = TimeSpan.FromTicks(pt);
                    row[11] = processSpan.Hours.ToString() + ":" + processSpan.Minutes.ToString() + ":" + processSpan.Seconds.ToString();

                    long tt = ticket.EndTime != null ? ticket.EndTime.Value.Ticks - ticket.PrintTime.Ticks : 0;
                    TimeSpan totalSpan = TimeSpan.FromTicks(tt);
                    row[12] = totalSpan.Hours.ToString() + ":" + totalSpan.Minutes.ToString() + ":" + totalSpan.Seconds.ToString();

                    // The transfer count adds both the service-transfer and the transfer records
                    // for the ticket.
                    row[13] = (countServiceTransfer + countTransfer);
                    // The report user comes from the "MagicUser" session value and is the same on
                    // every row.
                    row[14] = users.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;

                    row[15] = SignUser;
                    row[16] = SignDescription;
                    row[17] = db.qmConfig.FirstOrDefault().PlaceName.ToString();

                    row[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    table.Rows.Add(row);
                }
            }
            return table;
        }


        #endregion
    }
}
