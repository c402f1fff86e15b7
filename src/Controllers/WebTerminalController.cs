/*
 * The Index action builds the web terminal screen for the calling machine. It resolves the
 * request's IP to a name with DetermineCompName and maps that name to a terminal with
 * DeterminateTerminalByIP. It then loads lookup tables, transfer targets, statuses, the macro's
 * segment IDs and an unfinished ticket from today to refill, plus votebook and license flags, and
 * puts all of these in ViewBag for the view. Each failure, including any exception, redirects to
 * ThrowError with ErrorCode 1 and the resolved name as the message.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Helpers;
using Dorrabex.EvneNo.Web.Models;
using FluentValidation.Results;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
        /// <summary>
        /// Every exit except the final View() redirects to ThrowError with ErrorCode 1, so the view
        /// only ever renders with a resolved, nonzero terminal.
        /// </summary>
        [IsLogged]
        public ActionResult Index()
        {
            try
            {
                bool IsLicenseValid = false;
                qmTerminal LoginTerminal;
                string ip = Request.UserHostAddress;
                string IPAddress = Request.GetIpAddress();
                // The result of DetermineCompName replaces the raw host address. A result
                // containing "ERR:" counts as a failure and is sent to ThrowError as the message.
                ip = DetermineCompName(IPAddress);
                if (ip.Contains("ERR:"))
                {
                    ViewBag.IP = ip;
                    return RedirectToAction("ThrowError", new { ErrorCode = 1, message = ip });
                }
                // The lists start empty so they are definitely assigned before the database block
                // fills them.
                List<qmTicket> WaitingList = new List<qmTicket>();
                List<qmTerminalConnection> connections = new List<qmTerminalConnection>();
                List<qmUser> userlist = new List<qmUser>();
                List<qmBranch> branches = new List<qmBranch>();
                List<qmTerminal> allterminals = new List<qmTerminal>();
                using (EvneNoEntities db = new EvneNoEntities())
                {
                    // Whole tables are read into memory unfiltered and go to the view as they are.
                    connections = db.qmTerminalConnection.ToList();
                    userlist = db.qmUser.ToList();
                    branches = db.qmBranch.ToList();
                    allterminals = db.qmTerminal.ToList();
                    var ATRs = db.qmAutoTransferRule.ToList();
                    // A null terminal and a terminal with TerminalID 0 are both rejected with the
                    // same redirect.
                    var terminal = DeterminateTerminalByIP(ip);
                    if (terminal != null)
                    {
                        if(terminal.TerminalID == 0)
                        {
                            ViewBag.IP = ip;
                            return RedirectToAction("ThrowError", new { ErrorCode = 1, message = ip });
                        }
                        else
                        {
                            LoginTerminal = terminal;
                            // The waiting list comes from ServiceMacroNextTicket, keyed by this
                            // terminal and its macro.
                            WaitingList = ServiceMacroNextTicket(terminal.TerminalID, terminal.MacroID);
                        }
                    }
                    else
                    {
                        ViewBag.IP = ip;
                        return RedirectToAction("ThrowError", new { ErrorCode = 1, message = ip });
                    }
                    var ServiceList = db.qmService.ToList();
                    var SegmentList = db.qmSegment.ToList();
                    // If no macro has this ID, Find returns null, macro.XMLField below throws, and
                    // the catch block redirects.
                    var macro  = db.qmMacro.Find(LoginTerminal.MacroID);
                    List<qmSegment> ServiceTransfer = new List<qmSegment>();
                    List<qmTerminal> TerminalTransfer = new List<qmTerminal>();
                    List<qmStatus> Statuses = new List<qmStatus>();
                    // Rules in the terminal's rule group are split by IsTerminal. When it is
                    // false, TransferID is looked up as a segment, and when it is true, as a
                    // terminal.
                    var serviceRules = db.qmTransferRule.Where(x => x.TransferRuleGroupID == terminal.TransferRuleGroupID && x.IsTerminal == false).ToList();
                    var terminalRules = db.qmTransferRule.Where(x => x.TransferRuleGroupID == terminal.TransferRuleGroupID && x.IsTerminal == true).ToList();
                    var statusterminal = db.qmStatusTerminal.Where(x => x.TerminalID == terminal.TerminalID).ToList();
                    // Find is called once per rule, in rule order. An ID with no matching row adds
                    // null to the list.
                    foreach (var item in serviceRules)
                    {
                        ServiceTransfer.Add(db.qmSegment.Find(item.TransferID));
                    }
                    foreach (var item in statusterminal)
                    {
                        Statuses.Add(db.qmStatus.Find(item.StatusID));
                    }
                    foreach (var item in terminalRules)
                    {
                        TerminalTransfer.Add(db.qmTerminal.Find(item.TransferID));
                    }
                    // The non-greedy pattern takes each <segment>…</segment> pair separately.
                    // Because "." does not match a newline, a pair split across lines is skipped.
                    var segmentMatches = Regex.Matches(macro.XMLField, "<segment>.*?</segment>");
                    var segmentTags = segmentMatches.Cast<Match>().Select(match => match.Value).ToList();
                    var segmentIds = "";
                    int counterseg = 0;
                    foreach (var item in segmentTags)
                    {
                        // A comma is added after every ID but the last. For example,
                        // "<segment>3</segment><segment>7</segment>" gives "3,7".
                        counterseg++;
                        if (counterseg == segmentTags.Count())
                        {
                            var segmentId = item;
                            segmentId = item.Replace("<segment>", "");
                            segmentId = segmentId.Replace("</segment>", "");
                            segmentIds += segmentId;
                        }
                        else
                        {
                            var segmentId = item;
                            segmentId = item.Replace("<segment>", "");
                            segmentId = segmentId.Replace("</segment>", "");
                            segmentIds += segmentId + ",";
                        }
                    }
                    // This finds the first ticket called at this terminal that has no EndTime and
                    // whose CallingTime falls on today's calendar date. Day, month and year are
                    // compared separately.
                    var notended = db.qmTicket.Where(x => x.CalledTerminalID == terminal.TerminalID && x.EndTime == null && x.CallingTime.Value.Day == DateTime.Now.Day && x.CallingTime.Value.Month == DateTime.Now.Month && x.CallingTime.Value.Year == DateTime.Now.Year).FirstOrDefault();
                    if (notended != null)
                    {
                        // Only the latest service transfer and the latest terminal transfer count,
                        // chosen by the highest ID.
                        var fromservice = db.qmTransferService.Where(x => x.TicketID == notended.TicketID).OrderByDescending(x => x.TransferServiceID).FirstOrDefault();
                        var fromterminal = db.qmTransfer.Where(x => x.TicketID == notended.TicketID).OrderByDescending(x => x.TransferID).FirstOrDefault();
                        var historiccalled = db.qmTicketHistory.Where(x => x.TicketID == notended.TicketID && x.IsCalled == null).FirstOrDefault();
                        // The ticket is refilled only when it has no history row with IsCalled
                        // null.
                        if (historiccalled == null)
                        {
                            // A ticket that was never transferred is refilled as it is.
                            if (fromservice == null && fromterminal == null)
                            {
                                ViewBag.AutoFillTicket = notended;
                            }
                            else
                            {
                                
                                // If the ticket was transferred, it is refilled when its latest
                                // service transfer was called at this terminal or its latest
                                // terminal transfer targets this terminal with TransferCalled set.
                                // Either check alone is enough.
                                if (fromservice != null) {
                                    if (fromservice.TransferCalled == true && fromservice.TerminalID == terminal.TerminalID)
                                    {
                                        ViewBag.AutoFillTicket = notended;
                                    }
                                }
                                if(fromterminal != null) {
                                    if (fromterminal.TransferTerminalID == terminal.TerminalID && fromterminal.TransferCalled == true)
                                    {
                                        ViewBag.AutoFillTicket = notended;
                                    }
                                }
                            }
                        }

                    }
                    // The first votebook triggered by this terminal is used; 0 tells the view
                    // there is none.
                    var votebook = db.qmVotebook.Where(x => x.TriggerTerminalID == LoginTerminal.TerminalID).FirstOrDefault();
                    if (votebook != null)
                    {
                        ViewBag.RelatedVotebook = votebook.VotebookID;
                    }
                    else
                    {
                        ViewBag.RelatedVotebook = 0;
                    }
                        // Only the first config row is read. Its PlaceName is matched against the
                        // license below.
                        var config = db.qmConfig.FirstOrDefault();
                    if (config.VotebookOn == true)
                    {
                        ViewBag.IsVotebookEnabled = true;
                    }
                    else
                    {
                        ViewBag.IsVotebookEnabled = false;
                    }
                    // A second context reads only the license table.
                    using (EvneNoEntities licenseDb = new EvneNoEntities())
                    {
                        // Only the license with the highest LicenseID is checked. If no license
                        // exists, IsLicenseValid stays false.
                        var lastActiveLicense = licenseDb.qmLicense.OrderByDescending(x => x.LicenseID).FirstOrDefault();
                        if (lastActiveLicense != null)
                        {
                            // The decrypted text is split on '|'. Part 0 is the place name and
                            // part 1 is a date string, which DateTime.Parse reads using the
                            // current culture.
                            var decryptedLicense = CryptoHelper.Decrypt(lastActiveLicense.LicenseCode, "LICENSE_KEY_PLACEHOLDER").Split('|');
                            var placename = decryptedLicense[0];
                            var enddatetime = decryptedLicense[1];
                            // IsLicenseValid, shown to the view as Maintenance, becomes true only
                            // when the place name matches config.PlaceName and the date comparison
                            // holds.
                            if(config.PlaceName == placename)
                            {
                                var parsedExpirationEndDate = DateTime.Parse(enddatetime);
                                if (DateTime.Now >= parsedExpirationEndDate)
                                {
                                    IsLicenseValid = true;
                                }
                            }
                        }
                    }
                    ViewBag.Connections = connections;
                    ViewBag.userlist = userlist;
                    ViewBag.branches = branches;
                    ViewBag.allterminals = allterminals;
                    var emptyList = new List<qmTicket>();
                    // Distinct removes repeated tickets using the type's default equality.
                    ViewBag.WaitingList = WaitingList.Count > 0 ? WaitingList.Distinct().ToList() : emptyList;
                    ViewBag.LoginTerminal = terminal;
                    ViewBag.ServiceList = ServiceList;
                    ViewBag.SegmentList = SegmentList;
                    ViewBag.TerminalTransfer = TerminalTransfer;
                    ViewBag.ServiceTransfer = ServiceTransfer;
                    ViewBag.Segments = segmentIds;
                    ViewBag.Statuses = Statuses;
                    ViewBag.Maintenance = IsLicenseValid;
                    ViewBag.ATRs = ATRs;
                }
                ViewBag.IP = ip;
                return View();
            }
            catch (Exception ex)
            {
                // Frame 0 of the exception's trace is where the exception was thrown.
                // GetFileLineNumber gives 0 when no debug symbols are present, and that number
                // goes to ThrowError as matchingLine.
                StackTrace stackTrace = new StackTrace(ex, true);
                StackFrame frame = stackTrace.GetFrame(0);
                int line = frame.GetFileLineNumber();
                string ip = "";
                string IPAddress = Request.GetIpAddress();
                // The name is resolved again because the ip variable from the try block is out of
                // scope here.
                ip = DetermineCompName(IPAddress);
                ViewBag.IP = ip;
                return RedirectToAction("ThrowError", new { ErrorCode = 1, message = ip, matchingLine = line });
            }
        }
    }
}
