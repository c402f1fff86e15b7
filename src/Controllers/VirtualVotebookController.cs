/*
 * Runs an in-browser survey kiosk whose setup is found by matching the caller's remote IP address
 * against a qmVotebook row, which selects the survey and screen design. Index and Votebook load
 * that setup. StartSurvey inserts a qmSurveyFill and hands its SurveyFillID to the view.
 * SaveAnswer, RemoveLastAnswer and StopSurvey all take that ID, so StartSurvey has to run before
 * them. The Get* actions resolve a ticket number into display values, falling back to
 * placeholders. Each action opens and disposes its own EvneNoEntities context, so the actions
 * share no state except the database rows they read and write.
 */
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// Every action returns its default view and passes data only through ViewBag, so the view
    /// names and ViewBag keys form the contract with the pages.
    /// </summary>
    public class VirtualVotebookController : Controller
    {
        // GET: VirtualVotebook
        public ActionResult Index(int? TicketID)
        {
            // The kiosk is identified purely by the client address the server reports. Two devices
            // behind the same address therefore resolve to the same votebook row.
            var myip = Request.ServerVariables["REMOTE_ADDR"];
            using (var db = new EvneNoEntities())
            {
                // FirstOrDefault picks one row if several share the IP, and yields null if none
                // match. In the null case ViewBag.selectedvotebook is simply left unset.
                var votebook = db.qmVotebook.Where(x => x.VotebookIP == myip).FirstOrDefault();
                if (votebook != null)
                {
                    ViewBag.selectedvotebook = votebook;
                }
            }
            ViewBag.IP = myip;
            // TicketID is nullable, so a request without it passes null through to the view.
            ViewBag.TicketID = TicketID;
            return View();
        }

        [HttpPost]
        public ActionResult Votebook(FormCollection collection)
        {
            // lstVotebook is read from the form but not used below; the votebook is found by IP
            // again instead.
            var lstVotebook = collection.Get("lstVotebook");
            var txtTicket = collection.Get("txtTicket");

            var myip = Request.ServerVariables["REMOTE_ADDR"];

            using (var db = new EvneNoEntities())
            {
                var votebook = db.qmVotebook.Where(x => x.VotebookIP == myip).FirstOrDefault();
                // A device with no votebook row for its IP is sent back to Index rather than shown
                // a survey.
                if (votebook == null)
                    return RedirectToAction("Index");
                var survey = db.qmSurvey.Find(votebook.SurveyID);
                var questions = db.qmSurveyQuestion.Where(x => x.SurveyID == survey.SurveyID).ToList();
                // The answer list covers every question of the survey. It is built as one query
                // with an Any subquery, so the view can group answers by SurveyQuestionID without
                // further database calls.
                ViewBag.answers = db.qmSurveyAnswer.Where(a => db.qmSurveyQuestion.Any(q => q.SurveyID == survey.SurveyID && q.SurveyQuestionID == a.SurveyQuestionID)).ToList();
                var design = db.qmScreenDesign.Find(votebook.ScreenDesignID);
                qmTicket ticket = null;
                // A null or empty ticket field skips the lookup and leaves ticket null.
                if (txtTicket != null && txtTicket != "")
                {
                    // If the text is not a number, TryParse sets tickid to 0, so the lookup
                    // searches for TicketID 0. For example "abc" gives 0, while "42" gives 42.
                    int.TryParse(txtTicket, out int tickid);
                    ticket = db.qmTicket.Where(x => x.TicketID == tickid).FirstOrDefault();
                }
                ViewBag.votebook = votebook;
                ViewBag.survey = survey;
                ViewBag.questions = questions;
                ViewBag.design = design;
                // The raw ticket text goes to the view as typed, even when no matching ticket was
                // found.
                ViewBag.ticketid = txtTicket;
                ViewBag.ticket = ticket;
            }
            return View();
        }

        public ActionResult StartSurvey(int SurveyID,int CustomerID,int TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                // Zero is treated as "none" for the customer and ticket. For example CustomerID=0
                // is stored as null and CustomerID=7 is stored as 7. SurveyDate is a
                // culture-dependent short date string, while StartTime keeps the full timestamp.
                var surveyFill = new qmSurveyFill()
                {
                    CustomerID = (CustomerID==0)?null:new int?(CustomerID),
                    TicketID = (TicketID == 0) ? null : new int?(TicketID),
                    SurveyID = SurveyID,
                    StartTime=DateTime.Now,
                    SurveyDate=DateTime.Now.ToShortDateString(),
                    TotalPoint=0
                };

                db.qmSurveyFill.Add(surveyFill);
                db.Entry(surveyFill).State = EntityState.Added;
                db.SaveChanges();
                // SurveyFillID is read only after SaveChanges, so the view receives the key
                // assigned on insert. Later calls to SaveAnswer, StopSurvey and RemoveLastAnswer
                // pass this value back.
                ViewBag.SurveyFillID = surveyFill.SurveyFillID;
            }
            return View();
        }

        public ActionResult StopSurvey(int SurveyFillID,int TotalPoint)
        {
            using (var db = new EvneNoEntities())
            {
                var surveyFill = db.qmSurveyFill.Where(x => x.SurveyFillID == SurveyFillID).FirstOrDefault();
                // FinishTime marks completion. TotalPoint overwrites the 0 set in StartSurvey with
                // whatever total the client sends; nothing here recomputes it from the stored
                // answers.
                surveyFill.FinishTime = DateTime.Now;
                surveyFill.TotalPoint = TotalPoint;
                db.Entry(surveyFill).State = EntityState.Modified;
                db.SaveChanges();
            }
            return View();
        }

        public ActionResult SaveAnswer(int QuestionID,int AnswerID, int SurveyFillID,int? Point,string Comment)
        {
            using (var db = new EvneNoEntities())
            {
                // Each call appends one answer row, so answering the same question twice stores
                // two rows. Point and Comment may be null.
                var fillanswer = new qmSurveyFillAnswer()
                {
                    FillDateTime = DateTime.Now,
                    QuestionID = QuestionID,
                    SurveyAnswerID = AnswerID,
                    SurveyFillID = SurveyFillID,
                    Point = Point,
                    CommentText = Comment
                };
                db.qmSurveyFillAnswer.Add(fillanswer);
                db.Entry(fillanswer).State = EntityState.Added;
                db.SaveChanges();
            }

            return View();
        }

        public ActionResult RemoveLastAnswer(int SurveyFillID)
        {
            using (var db = new EvneNoEntities())
            {
                // The most recent answer is taken to be the one with the highest
                // SurveyFillAnswerID. Take(1).FirstOrDefault returns null when the fill has no
                // answers.
                var lastfill = db.qmSurveyFillAnswer.Where(x => x.SurveyFillID == SurveyFillID).OrderByDescending(x => x.SurveyFillAnswerID).Take(1).FirstOrDefault();
                db.qmSurveyFillAnswer.Remove(lastfill);
                db.Entry(lastfill).State = EntityState.Deleted;
                // SaveChanges returns the number of entries written, so deleting the one row gives
                // 1.
                var result = db.SaveChanges();

                if (result > 0)
                {
                    // Returning the removed row's SurveyAnswerID lets the page tell which answer
                    // was undone. A value of 0 means nothing was deleted.
                    ViewBag.AnswerID = lastfill.SurveyAnswerID;
                }
                else
                {
                    ViewBag.AnswerID = 0;
                }
            }
            return View();
        }

        public ActionResult GetCustomerName(string TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                // Non-numeric input becomes 0 through TryParse, and the ticket lookup then falls
                // through to the "Visitor" branch unless a ticket with ID 0 exists.
                int.TryParse(TicketID, out int iTicketID);
                var ticket = db.qmTicket.Where(x => x.TicketID == iTicketID).FirstOrDefault();
                if (ticket != null)
                {
                    var customer = db.qmCustomer.Where(x => x.CustomerID == ticket.CustomerID).FirstOrDefault();
                    if (customer != null)
                    {
                        // The displayed name is Name and Surname joined by a single space.
                        ViewBag.CustomerName = customer.Name +" " +customer.Surname;
                    }
                    else
                    {
                        // Both a ticket with no matching customer and a missing ticket give the
                        // same "Visitor" text.
                        ViewBag.CustomerName = "Visitor";
                    }
                }
                else
                {
                    ViewBag.CustomerName = "Visitor";
                }
            }
            return View();
        }

        public ActionResult GetCustomerID(string TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                // This follows the same lookup as GetCustomerName but returns a number. 0 stands
                // for no customer, which is the value StartSurvey turns into a null CustomerID.
                int.TryParse(TicketID, out int iTicketID);
                var ticket = db.qmTicket.Where(x => x.TicketID == iTicketID).FirstOrDefault();
                if (ticket != null)
                {
                    var customer = db.qmCustomer.Where(x => x.CustomerID == ticket.CustomerID).FirstOrDefault();
                    if (customer != null)
                    {
                        ViewBag.CustomerID = customer.CustomerID;
                    }
                    else
                    {
                        ViewBag.CustomerID = 0;
                    }
                }
                else
                {
                    ViewBag.CustomerID = 0;
                }
            }
            return View();
        }

        public ActionResult GetServiceName(string TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                int.TryParse(TicketID, out int iTicketID);
                var ticket = db.qmTicket.Where(x => x.TicketID == iTicketID).FirstOrDefault();
                if (ticket != null)
                {
                    // The service comes from the ticket's ServiceID. A missing ticket or a missing
                    // service both give "n/a".
                    var service = db.qmService.Where(x => x.ServiceID == ticket.ServiceID).FirstOrDefault();
                    if (service != null)
                    {
                        ViewBag.ServiceName = service.ServiceName;
                    }
                    else
                    {
                        ViewBag.ServiceName = "n/a";
                    }
                }
                else
                {
                    ViewBag.ServiceName = "n/a";
                }
            }
            return View();
        }

        public ActionResult GetSegmentName(string TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                int.TryParse(TicketID, out int iTicketID);
                var ticket = db.qmTicket.Where(x => x.TicketID == iTicketID).FirstOrDefault();
                if (ticket != null)
                {
                    // The segment is resolved through the ticket's SegmentID, with the same "n/a"
                    // fallback as the other name lookups.
                    var segment = db.qmSegment.Where(x => x.SegmentID == ticket.SegmentID).FirstOrDefault();
                    if (segment != null)
                    {
                        ViewBag.SegmentName = segment.SegmentName;
                    }
                    else
                    {
                        ViewBag.SegmentName = "n/a";
                    }
                }
                else
                {
                    ViewBag.SegmentName = "n/a";
                }
            }
            return View();
        }

        public ActionResult GetBranchName(string TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                int.TryParse(TicketID, out int iTicketID);
                var ticket = db.qmTicket.Where(x => x.TicketID == iTicketID).FirstOrDefault();
                if (ticket != null)
                {
                    // The branch is resolved through the ticket's BranchID. It falls back to "n/a"
                    // when either the ticket or the branch is not found.
                    var branch = db.qmBranch.Where(x => x.BranchID == ticket.BranchID).FirstOrDefault();
                    if (branch != null)
                    {
                        ViewBag.BranchName = branch.BranchName;
                    }
                    else
                    {
                        ViewBag.BranchName = "n/a";
                    }
                }
                else
                {
                    ViewBag.BranchName = "n/a";
                }
            }
            return View();
        }

        public ActionResult GetTerminalName(string TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                int.TryParse(TicketID, out int iTicketID);
                var ticket = db.qmTicket.Where(x => x.TicketID == iTicketID).FirstOrDefault();
                if (ticket != null)
                {
                    // The terminal is the one recorded in CalledTerminalID, not a general terminal
                    // field. A missing ticket or terminal gives "n/a".
                    var terminal = db.qmTerminal.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault();
                    if (terminal != null)
                    {
                        ViewBag.TerminalName = terminal.TerminalName;
                    }
                    else
                    {
                        ViewBag.TerminalName = "n/a";
                    }
                }
                else
                {
                    ViewBag.TerminalName = "n/a";
                }
            }
            return View();
        }

        public ActionResult GetUsername(string TicketID)
        {
            using (var db = new EvneNoEntities())
            {
                int.TryParse(TicketID, out int iTicketID);
                var ticket = db.qmTicket.Where(x => x.TicketID == iTicketID).FirstOrDefault();
                if (ticket != null)
                {
                    // The user is matched through CalledUserID and shown by FullName, with "n/a"
                    // when either lookup finds nothing.
                    var user = db.qmUser.Where(x => x.UserID  == ticket.CalledUserID).FirstOrDefault();
                    if (user != null)
                    {
                        ViewBag.Username = user.FullName;
                    }
                    else
                    {
                        ViewBag.Username = "n/a";
                    }
                }
                else
                {
                    ViewBag.Username = "n/a";
                }
            }
            return View();
        }
    }
}
