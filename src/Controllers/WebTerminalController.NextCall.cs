/*
 * Calls the next waiting ticket for a terminal at the user's own request and records the call. The
 * terminal's macro is passed to ServiceMacroNextTicket, and the first ticket it returns is
 * reloaded in this context. Inside one database transaction, either a pending transfer record or
 * the ticket itself is then stamped as called. The view receives text commands through ViewBag:
 * TicketCalled and FlashNumber for the call, plus WakeUpVotebook for each votebook this terminal
 * triggers when votebooks are on. Any exception rolls back and redirects to the error action.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using System.Web.Configuration;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using Microsoft.AspNet.SignalR.Messaging;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {

        /// <summary>
        /// TerminalID picks the queue and is stored as the calling terminal; UserID is stored only
        /// when the ticket itself is marked as called.
        /// </summary>
        [IsLogged]
        public ActionResult SelfNextCall(int TerminalID, int UserID)
        {
            using (var db = new EvneNoEntities())
            {
                // Each branch that writes saves and commits right away; the catch below rolls back
                // if anything throws.
                using (var transaction = db.Database.BeginTransaction())
                {
                    try
                    {
                        qmTerminal myTerminal = db.qmTerminal.Find(TerminalID);
                        // The list of tickets this terminal may call is computed from the terminal
                        // and its macro. Only its first element is used, so the order that list
                        // comes back in decides which ticket is called.
                        var FreeTickets = ServiceMacroNextTicket(TerminalID, Convert.ToInt32(myTerminal.MacroID));
                        if (FreeTickets.Count > 0)
                        {
                            qmTicket nextTicket = FreeTickets.First();

                            //on le sort de la liste et on le marque comme appelé par nous
                            qmTicket CallTicket = db.qmTicket.Where(x => x.TicketID == nextTicket.TicketID).FirstOrDefault();
                            //on le signe comme appelé, à lui ou au transfert
                            if (CallTicket.TicketID != 0)
                            {
                                // A transfer counts as pending only while TransferCalled is null
                                // or false, whereas a service transfer is found whatever its flag.
                                var pendingTransfer = db.qmTransfer.Where(x => x.TicketID == CallTicket.TicketID && (x.TransferCalled == null || x.TransferCalled == false)).FirstOrDefault();
                                var serviceTransfer = db.qmTransferService.Where(x => x.TicketID == CallTicket.TicketID).FirstOrDefault();
                                // When either kind of transfer exists, the call is recorded on the
                                // transfer row and the ticket row is not touched. A direct
                                // transfer takes precedence over a service transfer.
                                if (pendingTransfer != null || serviceTransfer != null)
                                {
                                    //on trouve le premier dans l'élément du bas qui a été appelé EST NON LU 
                                    //puis on met a jour le champ qu'il a été appelé
                                    if (pendingTransfer != null)
                                    {
                                        qmTransfer MyTransfer = db.qmTransfer.Where(x => x.TicketID == CallTicket.TicketID).OrderByDescending(x => x.TicketID).Where(x => x.TransferCalled == null || x.TransferCalled == false).FirstOrDefault();
                                        if (MyTransfer.TransferCalled == null || MyTransfer.TransferCalled == false)
                                        {
                                            MyTransfer.TransferCalled = true;
                                            // Only the time of day is stored, truncated to whole
                                            // seconds: a call at 14:05:09.730 is stored as
                                            // 14:05:09.
                                            MyTransfer.TransferCallTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                            db.Entry(MyTransfer).State = EntityState.Modified; //update this field.
                                            db.SaveChanges();
                                            transaction.Commit();
                                        }
                                        else
                                        {
                                            transaction.Rollback();
                                        }
                                    }
                                    else if (serviceTransfer != null)
                                    {
                                        qmTransferService MyTransferService = db.qmTransferService.Where(x => x.TicketID == CallTicket.TicketID).OrderByDescending(x => x.TicketID).Where(x => x.TransferCalled == null || x.TransferCalled == false).FirstOrDefault();
                                        if (MyTransferService.TransferCalled == null || MyTransferService.TransferCalled == false)
                                        {
                                            MyTransferService.TransferCalled = true;
                                            MyTransferService.TransferCallTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                            // Unlike direct transfers, service transfers also
                                            // record which terminal picked them up.
                                            MyTransferService.CalledTerminalID = TerminalID;
                                            db.Entry(MyTransferService).State = EntityState.Modified; //update this field.
                                            db.SaveChanges();
                                            transaction.Commit();
                                        }
                                        else
                                        {
                                            transaction.Rollback();
                                        }
                                    }
                                }
                                else
                                {
                                    //ajout pour ne plus afficher ce ticket sur l'affichage public (si le ticket a déjà été appelé)
                                    CallTicket.CallingTime = DateTime.Now;
                                    // The calling terminal and user are written only on this path;
                                    // transfer calls leave these ticket fields unchanged.
                                    CallTicket.CalledTerminalID = TerminalID;
                                    CallTicket.CalledUserID = UserID;
                                    CallTicket.IsPrinted = true;
                                    db.Entry(CallTicket).State = EntityState.Modified; //update this field.
                                    db.SaveChanges();
                                    transaction.Commit();
                                }

                                //is votebook on?

                                qmConfig config = db.qmConfig.FirstOrDefault();
                                // Votebook commands are built only when the first config row has
                                // VotebookOn set to true; null or false skips them.
                                if (config.VotebookOn == true)
                                {
                                    // Starting from an empty string means the view gets "" rather
                                    // than null when no votebook is linked to this terminal.
                                    ViewBag.VotebookMessage = "";
                                    //on reveille les terminaux à partir d'ici
                                    List<qmVotebook> votebooks = db.qmVotebook.Where(x => x.TriggerTerminalID == TerminalID).ToList();

                                    foreach (qmVotebook vbook in votebooks)
                                    {
                                        if (vbook != null)
                                        {
                                            // The last votebook gets no trailing "$", so the
                                            // commands are joined by that separator. For example,
                                            // votebooks 3 and 7 with ticket 42 give
                                            // "WakeUpVotebook(3,42)$WakeUpVotebook(7,42)".
                                            if (vbook != votebooks.Last())
                                            {
                                                ViewBag.VotebookMessage += "WakeUpVotebook(" + vbook.VotebookID + "," + CallTicket.TicketID + ")$";
                                            }
                                            else
                                            {
                                                ViewBag.VotebookMessage += "WakeUpVotebook(" + vbook.VotebookID + "," + CallTicket.TicketID + ")";
                                            }
                                        }
                                    }
                                }


                                ViewBag.ticketid = CallTicket.TicketID;
                                // The call is encoded for the view as function-call text.
                                // BagMessage also appends the server's current time, formatted
                                // with the current culture.
                                ViewBag.BagMessage = "TicketCalled(" + CallTicket.TicketID + "," + TerminalID + ")   [" + DateTime.Now.ToString() + "]   ";
                                ViewBag.InterBag = "FlashNumber(" + CallTicket.TicketID + "," + TerminalID + ")";
                            }
                            else
                            {
                                // A ticket ID of 0 is reported as ticket 0, in the same form used
                                // when nothing is free, and nothing is written.
                                ViewBag.BagMessage = "TicketCalled(0," + TerminalID + ")   [" + DateTime.Now.ToString() + "]   ";
                            }
                        }
                        else
                        {
                            // With an empty free-ticket list no row is updated and the view is
                            // told ticket 0 was called.
                            ViewBag.BagMessage = "TicketCalled(0," + TerminalID + ")   [" + DateTime.Now.ToString() + "]   ";
                        }

                    }
                    catch (Exception)
                    {
                        // The user is sent to ThrowError with ErrorCode 2 instead of the view, so
                        // any ViewBag values set before the failure are never shown.
                        transaction.Rollback();
                        return RedirectToAction("ThrowError", new { ErrorCode = 2 });
                    }
                }
            }



            // The default view for this action reads the ViewBag command strings set above.
            return View();
        }
    }
}
