/*
 * Serves the report page and turns a posted form into a rendered report file. Index narrows the
 * branch list to those linked to the session user and loads up to 1000 customers for the view.
 * GenerateReport reads the form, logs a TOUCH entry, picks an RDLC layout and a data builder by
 * report name, renders with LocalReport in the requested format and returns the bytes.
 * GeneralVotebook builds the rows for the votebook report, one per survey fill in the date range.
 * The session key "MagicUser" carries the user ID across all of these.
 */
using Dorrabex.EvneNo.Web.Models;
using static Dorrabex.EvneNo.Web.Models.ReportSet;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Data;
using System.IO;
using DataTable = System.Data.DataTable;
using Microsoft.Reporting.WebForms;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReporterController : Controller
    {
        [IsLogged]
        public ActionResult Index()
        {
            // Both lists are materialized with ToList before the context is disposed, so the view
            // reads plain lists and needs no open context.
            using (EvneNoEntities dbc = new EvneNoEntities())
            {
                List<qmBranch> loc = new List<qmBranch>();
                List<qmBranch> allLoc = dbc.qmBranch.ToList();

                // Convert.ToInt32 turns a missing session value into 0, so without a logged user
                // only links with UserID 0 would match.
                int userID = Convert.ToInt32(Session["MagicUser"]);
                List<qmUserBranch> ub = dbc.qmUserBranch.Where(x => x.UserID == userID).ToList();


                // Keeps the branch order of allLoc and adds each branch once, even if the user has
                // duplicate links; branches 1, 2, 3 with links to 3 and 1 give [1, 3].
                foreach (var brch in allLoc)
                {
                    if (ub.Where(x => x.BranchID == brch.BranchID).FirstOrDefault() != null)
                    {
                        loc.Add(brch);
                    }
                }

                // No ordering is applied, so the 1000 customers are whichever rows the database
                // returns first.
                List<qmCustomer> cst = dbc.qmCustomer.Take(1000).ToList();

                ViewBag.Branches = loc;
                ViewBag.Customers = cst;
            }

            return View();
        }

        [IsLogged]
        [HttpPostAttribute]
        public ActionResult GenerateReport(FormCollection form)
        {
            // The branch IDs stay strings and are later compared with BranchID.ToString(); "1,4"
            // becomes ["1", "4"]. If the field is absent, Get returns null and Split throws.
            List<string> injectionParameter = form.Get("lstBranch").Split(',').ToList();
            string title = form.Get("lstReport").ToString();
            string exportType = form.Get("lstFormat").ToString();
            // DateTime.Parse follows the server culture and throws FormatException on text it
            // cannot read; a bare day parses as 00:00 of that day.
            DateTime StartDate = DateTime.Parse(form.Get("startDate").ToString());
            DateTime EndDate = DateTime.Parse(form.Get("endDate").ToString());
            string SignUser = form.Get("signUser").ToString();
            string SignDescription = form.Get("signDescription").ToString();

            LocalReport localReport = new LocalReport();

            using (EvneNoEntities dbc = new EvneNoEntities())
            {
                // The log row is saved before any report work, so a request is recorded even when
                // the report name is unknown or rendering fails.
                dbc.qmLog.Add(new qmLog
                {
                    Action = "TOUCH",
                    ActionDate = DateTime.Now,
                    TableName = "qmReport (" + title + ")",
                    UserID = Convert.ToInt32(Session["MagicUser"])
                }
                    );

                dbc.SaveChanges();
            }

            // Each data source name must match the dataset name inside its RDLC file. UserBased,
            // BranchBased and AppointmentReport take no branch list, and CustomerBased takes a
            // customer ID instead.
            switch (title)
            {
                case "DetailedTicket":
                    localReport.ReportPath = Server.MapPath("~/Report/DetailedTicketReport.rdlc");
                    var dataSource = new ReportDataSource("DetailedTicketReport", DetailedTicketReport(StartDate, EndDate, SignUser, SignDescription,injectionParameter));
                    localReport.DataSources.Add(dataSource);
                    break;
                case "ServiceBased":
                    localReport.ReportPath = Server.MapPath("~/Report/ServiceBasedReport.rdlc");
                    var dataSource2 = new ReportDataSource("ServiceBasedReport", ServiceBasedReport(StartDate, EndDate, SignUser, SignDescription, injectionParameter));
                    localReport.DataSources.Add(dataSource2);
                    break;
                case "UserBased":
                    localReport.ReportPath = Server.MapPath("~/Report/UserBasedReport.rdlc");
                    var dataSource3 = new ReportDataSource("UserBasedReport", UserBasedReport(StartDate, EndDate, SignUser, SignDescription));
                    localReport.DataSources.Add(dataSource3);
                    break;
                case "TerminalBased":
                    localReport.ReportPath = Server.MapPath("~/Report/TerminalBasedReport.rdlc");
                    var dataSource4 = new ReportDataSource("TerminalBasedReport", TerminalBasedReport(StartDate, EndDate, SignUser, SignDescription, injectionParameter));
                    localReport.DataSources.Add(dataSource4);
                    break;
                case "BranchBased":
                    localReport.ReportPath = Server.MapPath("~/Report/BranchBasedReport.rdlc");
                    var dataSource5 = new ReportDataSource("BranchBasedReport", BranchBasedReport(StartDate, EndDate, SignUser, SignDescription));
                    localReport.DataSources.Add(dataSource5);
                    break;
                case "SegmentBased":
                    localReport.ReportPath = Server.MapPath("~/Report/SegmentBasedReport.rdlc");
                    var dataSource6 = new ReportDataSource("SegmentBasedReport", SegmentBasedReport(StartDate, EndDate, SignUser, SignDescription, injectionParameter));
                    localReport.DataSources.Add(dataSource6);
                    break;
                case "CustomerBased":
                    // lstCustomer is read only for this report, so other reports do not need the
                    // field.
                    int getItem = Convert.ToInt32(form.Get("lstCustomer").ToString());

                    localReport.ReportPath = Server.MapPath("~/Report/CustomerBasedReport.rdlc");
                    var dataSource7 = new ReportDataSource("CustomerBasedReport", CustomerBasedReport(StartDate,EndDate,SignUser,SignDescription,getItem));
                    localReport.DataSources.Add(dataSource7);

                    break;
                case "AppointmentReport":
                    localReport.ReportPath = Server.MapPath("~/Report/AppointmentReport.rdlc");
                    var dataSource8 = new ReportDataSource("AppointmentReport", AppointmentReport(StartDate, EndDate, SignUser, SignDescription));
                    localReport.DataSources.Add(dataSource8);
                    break;
                case "DetailedTicketJourney":
                    localReport.ReportPath = Server.MapPath("~/Report/DetailedTicketJourneyReport.rdlc");
                    var dataSource9 = new ReportDataSource("DetailedTicketJourneyReport", DetailedTicketJourney(StartDate, EndDate, SignUser, SignDescription, injectionParameter));
                    localReport.DataSources.Add(dataSource9);
                    break;
                case "VotebookReport":
                    localReport.ReportPath = Server.MapPath("~/Report/VotebookReport.rdlc");
                    var dataSource10 = new ReportDataSource("VotebookReport", GeneralVotebook(StartDate, EndDate, SignUser, SignDescription, injectionParameter));
                    localReport.DataSources.Add(dataSource10);
                    break;
                // Test sets a layout but adds no data source, and the default case leaves
                // ReportPath unset.
                case "Test":
                    localReport.ReportPath = Server.MapPath("~/Report/TestRpt.rdlc");
                    break;
                default:
                    break;
            }


            string mimeType;
            string encoding;
            string fileNameExtension;
            // exportType is used twice: as the OutputFormat here and as the render format name
            // below, with 0.2 inch margins on every side.
            string deviceInfo = "<DeviceInfo>" +
                                " <OutputFormat>" + exportType + "</OutputFormat>" +
                                " <MarginTop>0.2in</MarginTop>" +
                                " <MarginLeft>0.2in</MarginLeft>" +
                                " <MarginRight>0.2in</MarginRight>" +
                                " <MarginBottom>0.2in</MarginBottom>" +
                                "</DeviceInfo>";

            Warning[] warnings;
            string[] streams;

            byte[] renderedBytes;

            // Render fills mimeType, which becomes the response content type; the other out values
            // are not used.
            renderedBytes = localReport.Render(exportType, deviceInfo, out mimeType, out encoding, out fileNameExtension, out streams, out warnings);


            // No download name is passed, so the browser gets the bytes with only a content type.
            return File(renderedBytes, mimeType);

        }

        private object GeneralVotebook(DateTime StartDate, DateTime EndDate, string SignUser, string SignDescription, List<string> getBranch)
        {
            using (EvneNoEntities dbc = new EvneNoEntities())
            {
                VotebookReportDataTable impD = new VotebookReportDataTable();

                // Both ends are inclusive, but an end date given as a bare day means 00:00, so a
                // fill started later that day is outside the range.
                List<qmSurveyFill> votebll = dbc.qmSurveyFill.Where(x => x.StartTime >= StartDate && x.StartTime <= EndDate).ToList();


                foreach (var impDD in votebll)
                {

                    DataRow newRow = impD.NewRow();
                    // Columns are set by position, so the order of columns in
                    // VotebookReportDataTable must stay in step with these indexes.
                    newRow[0] = "n/a";
                    // A missing SurveyDate is replaced by a fixed fallback date. The value is
                    // converted to text and back through the current culture.
                    newRow[1] = Convert.ToDateTime(impDD.SurveyDate != null ? impDD.SurveyDate.ToString() : "01-01-2000");
                    newRow[2] = impDD.TotalPoint;

                    // Every fill costs separate queries for its ticket, branch, customer, user,
                    // terminal, answers, signing user and config, so a long range makes many
                    // database round trips.
                    var ticket = dbc.qmTicket.Where(x=>x.TicketID == impDD.TicketID).FirstOrDefault();
                    // A fill whose ticket belongs to a branch that was not chosen is left out.
                    if (ticket != null && !getBranch.Contains(ticket.BranchID.ToString()))
                        continue;
                    // A fill with no matching ticket is kept, with every ticket-based column set
                    // to "n/a".
                    if (ticket != null)
                    {
                        // Shown as prefix, a space, then the number.
                        newRow[4] = ticket.TicketPrefix +" "+ ticket.TicketNumber.ToString();

                        var brch = dbc.qmBranch.Where(x => x.BranchID == ticket.BranchID).FirstOrDefault();
                        if (brch != null)
                            newRow[3] = brch.BranchName;
                        else
                            newRow[3] = "n/a";

                        var cst = dbc.qmCustomer.Where(x=>x.CustomerID == ticket.CustomerID).FirstOrDefault();
                        if (cst != null)
                            newRow[5] = cst.Name + " " + cst.Surname;
                        else
                            newRow[5] = "n/a";

                        // CalledUserID and CalledTerminalID name the user and terminal that called
                        // the ticket; either may have no matching row and then shows "n/a".
                        var usr = dbc.qmUser.Where(x => x.UserID == ticket.CalledUserID).FirstOrDefault();
                        if (usr != null)
                            newRow[6] = usr.FullName;
                        else
                            newRow[6] = "n/a";

                        var trms = dbc.qmTerminal.Where(x => x.TerminalID == ticket.CalledTerminalID).FirstOrDefault();
                        if (trms != null)
                            newRow[7] = trms.TerminalName;
                        else
                            newRow[7] = "n/a";

                    }
                    else
                    {
                        newRow[3] = "n/a";
                        newRow[4] = "n/a";
                        newRow[5] = "n/a";
                        newRow[6] = "n/a";
                        newRow[7] = "n/a";
                    }


                    string getResp = "";

                    // All answer comments of the fill are joined, each followed by a newline; "A"
                    // and "B" give "A\nB\n", and a fill with no answers gets an empty string.
                    var getAnswers = dbc.qmSurveyFillAnswer.Where(x => x.SurveyFillID == impDD.SurveyFillID).ToList();

                    foreach (var itemAns in getAnswers)
                    {
                        getResp = getResp + itemAns.CommentText + "\n";
                    }

                    newRow[8] = getResp;
                    // The requested range is the same on every row, so the layout can show it as a
                    // header field.
                    newRow[9] = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();

                    TimeSpan ts;
                    if (impDD.FinishTime != null)
                    {
                        // Duration is FinishTime minus StartTime in ticks; a start at 10:00 and a
                        // finish at 10:05 give 00:05:00.
                        long elapsedTicks =  impDD.FinishTime.Value.Ticks - impDD.StartTime.Ticks;
                        ts = new TimeSpan(elapsedTicks);
                        newRow[14] = ts;
                    }
                    else
                    {
                        // An unfinished fill gets a zero duration rather than a null.
                        newRow[14] = TimeSpan.Parse("00:00:00");
                    }


                    // HttpContext.Session is the same session read by the action methods, so this
                    // is the user who requested the report.
                    int userid = Convert.ToInt32(HttpContext.Session["MagicUser"]);

                    // If the session user has no qmUser row, FirstOrDefault returns null and
                    // reading FullName throws; the same holds for an empty qmConfig table on the
                    // next lines.
                    newRow[10] = dbc.qmUser.Where(x => x.UserID == userid).FirstOrDefault().FullName;
                    newRow[11] = SignUser;
                    newRow[12] = SignDescription;
                    newRow[13] = dbc.qmConfig.FirstOrDefault().PlaceName.ToString();





                    impD.Rows.Add(newRow);
                }

                // The DataTable holds its own copies of the values, so it stays usable after the
                // context is disposed; it is returned as object and handed to ReportDataSource.
                return impD;
            }
        }
    }
}
