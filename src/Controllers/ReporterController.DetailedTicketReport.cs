/*
 * Builds the rows of a per-ticket report for a date range and a set of branches. The method loads
 * the tickets printed in the range and keeps those of the requested branches. It also loads every
 * service, segment, terminal and user into memory, so each row can look up names there. Transfer
 * counts and the place name are still queried from the database for each ticket. Each row holds
 * the ticket's identity, its looked-up names, its times, three durations, a transfer total, the
 * session user and the caller's signature fields.
 */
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
        private DataTable DetailedTicketReport(DateTime StartDate, DateTime EndDate, String SignUser, String SignDescription, List<String> getBranch)
        {
            // The typed table fixes the column order, and the rows below are filled by position,
            // so these indexes must match its column layout.
            Models.ReportSet.DetailedTicketReportDataTable DTTicket = new Models.ReportSet.DetailedTicketReportDataTable();
            using (EvneNoEntities DataModel = new EvneNoEntities())
            {
            
                List<qmTicket> Ticket = new List<qmTicket>();
                // Both ends of the range are inclusive; branch filtering happens afterwards on
                // this in-memory list.
                List<qmTicket> TicketDate = DataModel.qmTicket.Where(x => x.PrintTime >= StartDate && x.PrintTime <= EndDate).ToList();

                List<qmBranch> Branch = new List<qmBranch>();
                // Tickets are appended branch by branch in the order the IDs are given, so rows
                // come out grouped by branch, and an ID listed twice adds its tickets twice.
                for (int i = 0; i < getBranch.Count; i++)
                {
                    int bid = Convert.ToInt32(getBranch[i]);
                    Branch.Add(DataModel.qmBranch.Where(x => x.BranchID == bid).FirstOrDefault());
                    Ticket.AddRange(TicketDate.Where(x => x.BranchID == bid).ToList());
                }
                List<qmService> Service = DataModel.qmService.ToList();
                List<qmSegment> Segment = DataModel.qmSegment.ToList();
                List<qmTerminal> Terminal = DataModel.qmTerminal.ToList();
                List<qmUser> User = DataModel.qmUser.ToList();

                foreach (var ticket in Ticket)
                {
                    var DTTicketRow = DTTicket.NewRow();
                    //Get Count of Service Transfer
                    var countServiceTransfer = DataModel.qmTransferService.Where(x => x.TicketID == ticket.TicketID).Count();
                    var countTransfer = DataModel.qmTransfer.Where(x => x.TicketID == ticket.TicketID).Count();
                    DTTicketRow[0] = ticket.TicketPrefix + " " + ticket.TicketNumber.ToString();
                    DTTicketRow[1] = Branch.Where(x => x.BranchID == ticket.BranchID).FirstOrDefault().BranchName;
                    DTTicketRow[2] = Service.Where(x => x.ServiceID == ticket.ServiceID).FirstOrDefault().ServiceName;
                    DTTicketRow[3] = Segment.Where(x => x.SegmentID == ticket.SegmentID).FirstOrDefault().SegmentName;
                    // A ticket with no called terminal gets 0; otherwise it gets that terminal's
                    // number, or DBNull when the number is null.
                    DTTicketRow[4] = ticket.CalledTerminalID == null ? 0 : (object)Terminal.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault().TerminalNumber ?? DBNull.Value;
                    DTTicketRow[5] = ticket.CalledUserID == null ? "n/a" : User.Where(x => x.UserID == ticket.CalledUserID).FirstOrDefault().FullName;
                    DTTicketRow[6] = ticket.PrintTime.ToShortDateString();
                    DTTicketRow[7] = ticket.PrintTime.ToShortTimeString();
                    DTTicketRow[8] = ticket.CallingTime == null ? "n/a" : ticket.CallingTime.Value.ToShortTimeString();
                    DTTicketRow[9] = ticket.EndTime == null ? "n/a" : ticket.EndTime.Value.ToShortTimeString();

                    // Waiting time runs from printing to calling, and is zero if the ticket was
                    // never called. For example, printed at 09:00:00 and called at 09:12:30 gives
                    // "0:12:30"; the parts are not zero-padded, so five seconds shows as "5".
                    long wt = ticket.CallingTime != null ? ticket.CallingTime.Value.Ticks - ticket.PrintTime.Ticks : 0;
                    TimeSpan wtforamt = TimeSpan.FromTicks(wt);
                    DTTicketRow[10] = wtforamt.Hours.ToString() + ":" + wtforamt.Minutes.ToString() + ":" + wtforamt.Seconds.ToString();

                    // Processing time runs from calling to end and needs both times, otherwise it
                    // is zero.
                    long pt = ticket.EndTime == null || ticket.CallingTime == null ? 0 : ticket.EndTime.Value.Ticks - ticket.CallingTime.Value.Ticks;
                    TimeSpan ptforamt = TimeSpan.FromTicks(pt);
                    DTTicketRow[11] = ptforamt.Hours.ToString() + ":" + ptforamt.Minutes.ToString() + ":" + ptforamt.Seconds.ToString();

                    // Total time runs from printing to end, and is zero while the ticket has no
                    // end time.
                    long tt = ticket.EndTime != null ? ticket.EndTime.Value.Ticks - ticket.PrintTime.Ticks : 0;
                    TimeSpan ttforamt = TimeSpan.FromTicks(tt);
                    DTTicketRow[12] = ttforamt.Hours.ToString() + ":" + ttforamt.Minutes.ToString() + ":" + ttforamt.Seconds.ToString();

                    // Adds the service transfers and the plain transfers recorded for this ticket.
                    DTTicketRow[13] = (countServiceTransfer + countTransfer);
                    // The user ID is read from the session key "MagicUser" on every row.
                    DTTicketRow[14] = User.Where(x => x.UserID == Convert.ToInt32(Session["MagicUser"])).FirstOrDefault().FullName;

                    DTTicketRow[15] = SignUser;
                    DTTicketRow[16] = SignDescription;
                    // The signature fields, place name and range label hold the same values on
                    // every row.
                    DTTicketRow[17] = DataModel.qmConfig.FirstOrDefault().PlaceName.ToString();

                    DTTicketRow[18] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                    DTTicket.Rows.Add(DTTicketRow);
                }
            }
            return DTTicket;
        }


        #endregion
    }
}
