using Dorrabex.EvneNo.Web.Models;
using System;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// Made-up rows of one counter desk: a branch with one service and one segment (numbers 100-199 under
    /// the given prefix, no pause, reset at 00:00), and terminals whose macro takes the transfers sent
    /// to the terminal (TT 0), then the transfers into the segment (ST), then the segment's waiting
    /// tickets (FIFO). Used inside Run bodies.
    /// </summary>
    public class Desk
    {
        public int BranchID, ServiceID, SegmentID;
        public string Prefix;

        public static Desk Make(string name, string prefix)
        {
            var desk = new Desk { Prefix = prefix };
            using (var db = new EvneNoEntities())
            {
                var branch = new qmBranch { BranchName = name + " branch", CreationDate = DateTime.Now };
                db.qmBranch.Add(branch);
                db.SaveChanges();
                var service = new qmService
                {
                    BranchID = branch.BranchID, ServiceName = name + " service", ServicePrefix = prefix, TicketStartNumber = 100,
                    WorkTimeStart = TimeSpan.Zero, WorkTimeFinish = new TimeSpan(23, 59, 59)
                };
                db.qmService.Add(service);
                db.SaveChanges();
                var segment = new qmSegment
                {
                    ServiceID = service.ServiceID, SegmentName = name + " segment", SegmentPrefix = prefix,
                    TicketStartNumber = 100, TicketFinishNumber = 199
                };
                db.qmSegment.Add(segment);
                db.SaveChanges();
                desk.BranchID = branch.BranchID;
                desk.ServiceID = service.ServiceID;
                desk.SegmentID = segment.SegmentID;
            }
            return desk;
        }

        public string MacroXml()
        {
            string st = "<service>" + ServiceID + "</service><segment>" + SegmentID + "</segment>";
            return "<macro><line type=\"TT\"><argument>0</argument></line><line type=\"ST\"><st>" + st + "</st></line>"
                + "<line type=\"FIFO\"><fifo>" + st + "</fifo></line></macro>";
        }

        /// <summary>A terminal of the branch with its own macro; ruleGroup is its TransferRuleGroupID.</summary>
        public int Terminal(string name, int ruleGroup = 0, string ip = null, string macroXml = null)
        {
            using (var db = new EvneNoEntities())
            {
                var macro = new qmMacro { MacroName = name + " macro", XMLField = macroXml ?? MacroXml() };
                db.qmMacro.Add(macro);
                db.SaveChanges();
                var terminal = new qmTerminal
                {
                    BranchID = BranchID, TerminalName = name, TerminalNumber = 7, MacroID = macro.MacroID,
                    TransferRuleGroupID = ruleGroup, IPAddress = ip
                };
                db.qmTerminal.Add(terminal);
                db.SaveChanges();
                return terminal.TerminalID;
            }
        }

        /// <summary>A printed ticket of the segment, not called yet.</summary>
        public int Ticket(int number, DateTime? printTime = null)
        {
            using (var db = new EvneNoEntities())
            {
                var ticket = new qmTicket
                {
                    BranchID = BranchID, ServiceID = ServiceID, SegmentID = SegmentID, TicketNumber = number, TicketPrefix = Prefix,
                    PrintTime = printTime ?? DateTime.Now, IsPrinted = true
                };
                db.qmTicket.Add(ticket);
                db.SaveChanges();
                return ticket.TicketID;
            }
        }

        public static qmTicket Row(int ticketID)
        {
            using (var db = new EvneNoEntities())
                return db.qmTicket.Find(ticketID);
        }
    }
}
