/*
 * Exercises VirtualVotebookController, which serves tablet surveys. A qmVotebook row ties a tablet
 * address to a survey and a screen design. Index shows the tablet matching this machine, and
 * Votebook renders that survey's design, questions and answer buttons for a ticket. The
 * StartSurvey, SaveAnswer, RemoveLastAnswer and StopSurvey actions record a survey fill. The
 * lookup actions return one plain value per ticket id, falling back to "Visitor" and "0" when the
 * ticket lacks a customer. Rows are seeded through EvneNoEntities and pages are compared as HTML
 * strings.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class VirtualVotebookTests : WebTest
    {
        [Fact]
        public void TabletOfThisAddressOpensItsSurveyForTheTicket()
        {
            Run(() =>
            {
                int ticketId, surveyId, customerId, answerId;
                using (var db = new EvneNoEntities())
                {
                    var survey = new qmSurvey { SurveyName = "Open-Survey", CreationDate = DateTime.Now, IsActive = true };
                    db.qmSurvey.Add(survey);
                    var design = new qmScreenDesign { DesignName = "Open-Design", DesignSource = "<p class=\"vb\">Open-Design-Body</p>", CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    db.qmScreenDesign.Add(design);
                    var customer = new qmCustomer { Name = "Vera", Surname = "Vote" };
                    db.qmCustomer.Add(customer);
                    // Saving in three rounds is needed because each later row uses identities
                    // assigned in the round before. The question, votebook and ticket need the
                    // survey, design and customer ids, and the answer needs the question id.
                    db.SaveChanges();
                    var question = new qmSurveyQuestion { SurveyID = survey.SurveyID, Question = "How was the service?", OrderNumber = 1 };
                    db.qmSurveyQuestion.Add(question);
                    db.qmVotebook.Add(new qmVotebook { VotebookName = "Open-Tablet", VotebookIP = "127.0.0.1", SurveyID = survey.SurveyID, ScreenDesignID = design.ScreenDesignID });
                    var ticket = new qmTicket { TicketPrefix = "V", TicketNumber = 5, PrintTime = DateTime.Now, CustomerID = customer.CustomerID };
                    db.qmTicket.Add(ticket);
                    db.SaveChanges();
                    var answer = new qmSurveyAnswer { SurveyQuestionID = question.SurveyQuestionID, Answer = "Very good", Point = 5, OrderNumber = 1 };
                    db.qmSurveyAnswer.Add(answer);
                    db.SaveChanges();
                    ticketId = ticket.TicketID;
                    surveyId = survey.SurveyID;
                    customerId = customer.CustomerID;
                    answerId = answer.SurveyAnswerID;
                }
                // Index echoes the ticket id into the txtTicket field of a form that posts to
                // Votebook.
                var index = Site.Get<VirtualVotebookController>(c => c.Index(ticketId), "/VirtualVotebook/Index", "TicketID=" + ticketId);
                Assert.Contains("This tablet's address: 127.0.0.1", index.Body);
                Assert.Contains("<p>Open-Tablet</p>", index.Body);
                Assert.Contains("action=\"/VirtualVotebook/Votebook\"", index.Body);
                Assert.Contains("name=\"txtTicket\" value=\"" + ticketId + "\"", index.Body);

                var form = Site.Form("txtTicket", ticketId.ToString());
                var page = Site.Post<VirtualVotebookController>(c => c.Votebook(new System.Web.Mvc.FormCollection(form)), "/VirtualVotebook/Votebook", form);
                Assert.Contains("<h2>Open-Survey</h2>", page.Body);
                Assert.Contains("<p class=\"vb\">Open-Design-Body</p>", page.Body);
                Assert.Contains("<p>How was the service?</p>", page.Body);
                // Each answer becomes a button carrying its answer id and point. data-start holds
                // the StartSurvey url with the survey, customer and ticket ids, its ampersands
                // written as &amp; in the HTML.
                Assert.Contains("data-answer=\"" + answerId + "\" data-point=\"5\" onclick=\"answer(this)\">Very good</button>", page.Body);
                Assert.Contains("data-start=\"/VirtualVotebook/StartSurvey?SurveyID=" + surveyId + "&amp;CustomerID=" + customerId + "&amp;TicketID=" + ticketId + "\"", page.Body);
                Assert.Contains("/VirtualVotebook/GetCustomerName?TicketID=" + ticketId, page.Body);

                // A ticket field that holds no number opens the survey without a ticket.
                form = Site.Form("txtTicket", "A12");
                // "A12" shows up as TicketID=0 in the start url, and the name lookup answers
                // "Visitor" for the same text.
                page = Site.Post<VirtualVotebookController>(c => c.Votebook(new System.Web.Mvc.FormCollection(form)), "/VirtualVotebook/Votebook", form);
                Assert.Contains("TicketID=0\"", page.Body);
                Assert.Equal("Visitor", Site.Get<VirtualVotebookController>(c => c.GetCustomerName("A12"), "/VirtualVotebook/GetCustomerName").Body.Trim());
                // A tablet of another address is sent back to the start page.
                using (var db = new EvneNoEntities())
                {
                    db.qmVotebook.Single(x => x.VotebookName == "Open-Tablet").VotebookIP = "10.0.0.9";
                    db.SaveChanges();
                }
                page = Site.Post<VirtualVotebookController>(c => c.Votebook(new System.Web.Mvc.FormCollection(form)), "/VirtualVotebook/Votebook", form);
                // The redirect goes to the controller root rather than naming Index.
                Assert.Equal("/VirtualVotebook", page.Redirect);
            });
        }

        [Fact]
        public void SurveyFillKeepsTheAnswersLeftAfterUndoAndTheTotal()
        {
            Run(() =>
            {
                // The body is the new fill id. The ticket and customer zeros are stored as null,
                // as the asserts on TicketID and CustomerID below show.
                var start = Site.Get<VirtualVotebookController>(c => c.StartSurvey(801, 0, 0), "/VirtualVotebook/StartSurvey");
                int fillId = int.Parse(start.Body.Trim());
                // Arguments in order: question 11, answer 111, the fill, point 4 and comment
                // "quick", matching the fields asserted below.
                Site.Get<VirtualVotebookController>(c => c.SaveAnswer(11, 111, fillId, 4, "quick"), "/VirtualVotebook/SaveAnswer");
                Site.Get<VirtualVotebookController>(c => c.SaveAnswer(12, 122, fillId, 2, null), "/VirtualVotebook/SaveAnswer");
                // RemoveLastAnswer deletes the answer saved last and returns its answer id, 122,
                // leaving only answer 111 in the fill.
                Assert.Equal("122", Site.Get<VirtualVotebookController>(c => c.RemoveLastAnswer(fillId), "/VirtualVotebook/RemoveLastAnswer").Body.Trim());
                // StopSurvey stores 4 as TotalPoint and sets FinishTime; 4 is also the point of
                // the one answer left.
                Site.Get<VirtualVotebookController>(c => c.StopSurvey(fillId, 4), "/VirtualVotebook/StopSurvey");
                using (var db = new EvneNoEntities())
                {
                    var fill = db.qmSurveyFill.Single(x => x.SurveyFillID == fillId);
                    Assert.Equal(801, fill.SurveyID);
                    Assert.Null(fill.TicketID);
                    Assert.Null(fill.CustomerID);
                    Assert.Equal(4, fill.TotalPoint);
                    Assert.NotNull(fill.FinishTime);
                    var answer = db.qmSurveyFillAnswer.Where(x => x.SurveyFillID == fillId).Single();
                    Assert.Equal(111, answer.SurveyAnswerID);
                    Assert.Equal(11, answer.QuestionID);
                    Assert.Equal(4, answer.Point);
                    Assert.Equal("quick", answer.CommentText);
                }
            });
        }

        [Fact]
        public void LookupsNameTheCustomerServiceSegmentBranchCounterAndTellerOfTheTicket()
        {
            Run(() =>
            {
                string ticketId, bareTicketId, customerId;
                using (var db = new EvneNoEntities())
                {
                    var branch = new qmBranch { BranchName = "Look-Branch", CreationDate = DateTime.Now };
                    db.qmBranch.Add(branch);
                    var service = new qmService { ServiceName = "Look-Service" };
                    db.qmService.Add(service);
                    var customer = new qmCustomer { Name = "Lou", Surname = "Look" };
                    db.qmCustomer.Add(customer);
                    var terminal = new qmTerminal { TerminalName = "Look-Desk" };
                    db.qmTerminal.Add(terminal);
                    var user = new qmUser { FullName = "Look Teller", Username = "lookteller", CreationDate = DateTime.Now, UserRoleID = 1 };
                    db.qmUser.Add(user);
                    // The first save assigns the service id that the segment needs; the second
                    // assigns the segment id that the ticket needs.
                    db.SaveChanges();
                    var segment = new qmSegment { SegmentName = "Look-Segment", ServiceID = service.ServiceID };
                    db.qmSegment.Add(segment);
                    db.SaveChanges();
                    var ticket = new qmTicket
                    {
                        BranchID = branch.BranchID, ServiceID = service.ServiceID, SegmentID = segment.SegmentID, CustomerID = customer.CustomerID,
                        CalledTerminalID = terminal.TerminalID, CalledUserID = user.UserID, PrintTime = DateTime.Now
                    };
                    // This ticket holds only a print time, so the lookups on it must fall back.
                    var bare = new qmTicket { PrintTime = DateTime.Now };
                    db.qmTicket.Add(ticket);
                    db.qmTicket.Add(bare);
                    db.SaveChanges();
                    ticketId = ticket.TicketID.ToString();
                    bareTicketId = bare.TicketID.ToString();
                    customerId = customer.CustomerID.ToString();
                }
                // Each lookup takes the ticket id as a string and returns a single value as the
                // body, trimmed before comparison.
                Assert.Equal(customerId, Site.Get<VirtualVotebookController>(c => c.GetCustomerID(ticketId), "/VirtualVotebook/GetCustomerID").Body.Trim());
                // The customer name comes back as name and surname joined by one space.
                Assert.Equal("Lou Look", Site.Get<VirtualVotebookController>(c => c.GetCustomerName(ticketId), "/VirtualVotebook/GetCustomerName").Body.Trim());
                Assert.Equal("Look-Service", Site.Get<VirtualVotebookController>(c => c.GetServiceName(ticketId), "/VirtualVotebook/GetServiceName").Body.Trim());
                Assert.Equal("Look-Segment", Site.Get<VirtualVotebookController>(c => c.GetSegmentName(ticketId), "/VirtualVotebook/GetSegmentName").Body.Trim());
                Assert.Equal("Look-Branch", Site.Get<VirtualVotebookController>(c => c.GetBranchName(ticketId), "/VirtualVotebook/GetBranchName").Body.Trim());
                Assert.Equal("Look-Desk", Site.Get<VirtualVotebookController>(c => c.GetTerminalName(ticketId), "/VirtualVotebook/GetTerminalName").Body.Trim());
                Assert.Equal("Look Teller", Site.Get<VirtualVotebookController>(c => c.GetUsername(ticketId), "/VirtualVotebook/GetUsername").Body.Trim());
                // A ticket without a customer or a call: the survey screen names a visitor.
                Assert.Equal("Visitor", Site.Get<VirtualVotebookController>(c => c.GetCustomerName(bareTicketId), "/VirtualVotebook/GetCustomerName").Body.Trim());
                // The id lookup answers "0" for a ticket with no customer.
                Assert.Equal("0", Site.Get<VirtualVotebookController>(c => c.GetCustomerID(bareTicketId), "/VirtualVotebook/GetCustomerID").Body.Trim());
            });
        }
    }
}
