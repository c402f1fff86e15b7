/*
 * Builds a report page from a stored report definition and a date range passed in through
 * TempData, then records the request. The report's XML is parsed, and its root's first attribute
 * picks one of two paths. "Quick" gathers finished tickets for each listed branch and each
 * service-segment pair, then turns them into one ReportDto row per ticket, filling only the
 * columns named in the Items list. "Advanced" turns each Element node into a GenericDTO with its
 * layout attributes and branches, and for Field elements it sums figures from GetFigure branch by
 * branch. The Quick path returns the QuickReport view before any log is written; every other type,
 * including an unrecognised one, adds a report log row and returns the Detail view.
 */
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using System.Xml.Linq;
using Dorrabex.EvneNo.Web.Domain.Dtos;
namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class ReportsController : BaseController
    {
        /// <summary>
        /// Takes no parameters: its inputs are the TempData entries "Id", "Start" and "End" and the
        /// Session value "MagicUser". Reading TempData here marks those entries for removal when
        /// the request ends, so reloading the page without new TempData leads to the Index
        /// redirect.
        /// </summary>
        public ActionResult CustomReport()
        {
            // One context serves every query, the lookups in both paths and the final SaveChanges,
            // and it is disposed when the action returns.
            using (EvneNoEntities context = new EvneNoEntities())
            {
                // Only the two dates are checked. A missing Id becomes 0 through Convert.ToInt32,
                // so the lookup below looks for report 0 and redirects when no such report exists.
                if (TempData["Start"] != null && TempData["End"] != null)
                {
                    int loginUserId = Convert.ToInt32(Session["MagicUser"]);
                    var id = Convert.ToInt32(TempData["Id"]);
                    // Direct casts, so the TempData entries must hold DateTime values or an
                    // InvalidCastException is thrown.
                    var startDate = (DateTime)TempData["Start"];
                    var endDate = (DateTime)TempData["End"];
                    // Returns null when no report has this id, and throws if more than one row
                    // shares it.
                    var report = context.qmReport.SingleOrDefault(rp => rp.ReportID == id);
                    if(report==null)
                    {
                        return RedirectToAction("CustomReports");
                    }
                    GenericReportViewModel myViewModel = new GenericReportViewModel();
                    myViewModel.Report = report;
                    // The type is read from the root's first attribute, whatever that attribute is
                    // named. A root with no attributes makes FirstAttribute null, and reading its
                    // Value then throws. XML that does not parse throws before any branch is
                    // chosen.
                    var type = XElement.Parse(myViewModel.Report.ReportXaml).FirstAttribute.Value;
                    if (type == "Quick") 
                    {
                        var elements = XElement.Parse(myViewModel.Report.ReportXaml);
                        // Each Branch element's first node holds the branch id as text. For
                        // example, <Branch>7</Branch> gives the text "7" and branch 7.
                        var branches = elements.Element("Branches").Elements("Branch").ToList();
                        for (int i = 0; i < branches.Count; i++)
                        {
                            var branchId = Convert.ToInt32(branches[i].FirstNode.ToString());
                            var branch = context.qmBranch.SingleOrDefault(b => b.BranchID == branchId);
                            myViewModel.Branches.Add(branch);
                            // The pair list is read again for every branch, so each branch is
                            // combined with each service-segment pair. Two branches and three
                            // pairs give six ticket queries.
                            var servicesSegments = elements.Element("ServicesNSegments").Elements("ServiceNSegment").ToList();
                            for (int j = 0; j < servicesSegments.Count; j++)
                            {
                                // A pair's first child element holds the service id and its last
                                // child element holds the segment id. Each child is turned back
                                // into markup and parsed again to read its Value. A pair whose
                                // first child is <Service>4</Service> and last child is
                                // <Segment>9</Segment> gives service 4 and segment 9.
                                var serviceId = Convert.ToInt32(XElement.Parse(servicesSegments[j].FirstNode.ToString()).Value);
                                var service = context.qmService.SingleOrDefault(s => s.ServiceID == serviceId);
                                // A context returns the same instance for the same key, so
                                // Contains finds a service that an earlier pair already loaded and
                                // lists it only once. Segments are handled the same way below.
                                if(!myViewModel.Services.Contains(service))
                                    myViewModel.Services.Add(service);
                                var segmentId = Convert.ToInt32(XElement.Parse(servicesSegments[j].LastNode.ToString()).Value);
                                var segment = context.qmSegment.SingleOrDefault(s => s.SegmentID == segmentId);
                                if (!myViewModel.Segments.Contains(segment))
                                    myViewModel.Segments.Add(segment);
                                // The date range includes both ends. Only tickets with a call
                                // time, a calling terminal and an end time are kept. A pair listed
                                // twice in the XML adds its tickets twice.
                                myViewModel.Tickets.AddRange(context.qmTicket.Where(ticket => ticket.BranchID == branchId && ticket.ServiceID == serviceId && ticket.SegmentID == segmentId && ticket.PrintTime >= startDate && ticket.PrintTime <= endDate&&ticket.PrintTime!=null&&ticket.CallingTime!=null&&ticket.CalledTerminalID!=null&&ticket.EndTime!=null));
                            }
                        }

                        // Each flag is true when at least one Item's last node, taken as text,
                        // contains the column label. The test is a substring match on the node's
                        // string, so a bare text node and a wrapping element both match. A report
                        // with no Items element throws here.
                        var ticketNumber = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Ticket Number"));
                        var branchName = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Branch Name"));
                        var serviceName = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Service Name"));
                        var segmentName = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Segment Name"));
                        var terminalNumber = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Terminal Number"));
                        var tellerName = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Teller Name"));
                        var visitDate = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Visit Date"));
                        var printTime = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Print Time"));
                        var callTime = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Call Time"));
                        var endTime = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("End Time"));
                        var waitingTime = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Waiting Time"));
                        var operationTime = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Operation Time"));
                        var processTime = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Process Time"));
                        var customerName = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Customer Name"));
                        var customerSurname = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Customer Surname"));
                        var customerFullname = elements.Element("Items").Elements("Item").Any(x => x.LastNode.ToString().Contains("Customer Fullname"));
                        // Builds one ReportDto per ticket, in the order the tickets were added.
                        // TicketNumber is always filled: prefix "A" and number 12 give "A 12".
                        for (int j=0;j<myViewModel.Tickets.Count();j++)
                        {
                            var ticketModel = myViewModel.Tickets[j];
                            var reportDto = new ReportDto();
                            reportDto.TicketId = ticketModel.TicketID;
                            reportDto.TicketNumber = string.Format("{0} {1}",ticketModel.TicketPrefix,ticketModel.TicketNumber);
                            if (branchName)
                                reportDto.BranchName = myViewModel.Branches.SingleOrDefault(att => att.BranchID == ticketModel.BranchID).BranchName;
                            if (serviceName)
                                reportDto.ServiceName = myViewModel.Services.SingleOrDefault(atu => atu.ServiceID == ticketModel.ServiceID).ServiceName;
                            if (segmentName)
                                reportDto.SegmentName = myViewModel.Segments.SingleOrDefault(atv => atv.SegmentID == ticketModel.SegmentID).SegmentName;
                            if (terminalNumber)
                                reportDto.TerminalNumber = ticketModel.qmTerminal.TerminalName;
                            if (tellerName)
                                reportDto.TellerName = ticketModel.qmUser.FullName;
                            if (visitDate)
                                reportDto.VisitDate = ticketModel.PrintTime.ToLongDateString();
                            if (printTime)
                                reportDto.PrintTime = ticketModel.PrintTime.ToLongTimeString();
                            if (callTime)
                                reportDto.CallTime = ticketModel.CallingTime.Value.ToLongTimeString();
                            if (endTime)
                                reportDto.EndTime = ticketModel.EndTime.Value.ToLongTimeString();
                            if (waitingTime)
                            {
                                // Waiting time runs from print to call. A span under one day is
                                // shown as hours:minutes:seconds, so 1 h 5 min 30 s gives
                                // "01:05:30". A span of one day or more adds a leading day field,
                                // so 1 day 2 h 3 min 4 s gives "01:02:03:04".
                                var timeSpend = ticketModel.CallingTime - ticketModel.PrintTime;
                                if (timeSpend < TimeSpan.FromDays(1))
                                {
                                    reportDto.WaitingTime = String.Format("{0:00}:{1:00}:{2:00}", timeSpend.Value.Hours, timeSpend.Value.Minutes, timeSpend.Value.Seconds);
                                }
                                else
                                {
                                    reportDto.WaitingTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", timeSpend.Value.Days, timeSpend.Value.Hours, timeSpend.Value.Minutes, timeSpend.Value.Seconds);
                                }
                            }
                            if (operationTime)
                            {
                                // Operation time runs from call to end, and uses the same two
                                // formats as the waiting time.
                                var timeSpend = ticketModel.EndTime - ticketModel.CallingTime;
                                if (timeSpend < TimeSpan.FromDays(1))
                                {
                                    reportDto.OperationTime = String.Format("{0:00}:{1:00}:{2:00}", timeSpend.Value.Hours, timeSpend.Value.Minutes, timeSpend.Value.Seconds);
                                }
                                else
                                {
                                    reportDto.OperationTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", timeSpend.Value.Days, timeSpend.Value.Hours, timeSpend.Value.Minutes, timeSpend.Value.Seconds);
                                }
                            }
                            if (processTime)
                            {
                                // Process time runs from print to end. For a given ticket it is
                                // the sum of the waiting time and the operation time.
                                var timeSpend = ticketModel.EndTime - ticketModel.PrintTime;
                                if (timeSpend < TimeSpan.FromDays(1))
                                {
                                    reportDto.ProcessTime = String.Format("{0:00}:{1:00}:{2:00}", timeSpend.Value.Hours, timeSpend.Value.Minutes, timeSpend.Value.Seconds);
                                }
                                else
                                {
                                    reportDto.ProcessTime = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", timeSpend.Value.Days, timeSpend.Value.Hours, timeSpend.Value.Minutes, timeSpend.Value.Seconds);
                                }
                            }
                            // Customer columns are filled only for tickets with a positive
                            // CustomerID; the other tickets leave them unset. The full name takes
                            // two lookups and joins Name and Surname with a single space.
                            if (ticketModel.CustomerID != null && ticketModel.CustomerID > 0)
                            {
                                if (customerName)
                                    reportDto.CustomerName = context.qmCustomer.SingleOrDefault(customer => customer.CustomerID == ticketModel.CustomerID).Name;
                                if (customerSurname)
                                    reportDto.CustomerSurname = context.qmCustomer.SingleOrDefault(customer => customer.CustomerID == ticketModel.CustomerID).Surname;
                                if (customerFullname)
                                    reportDto.CustomerFullname = context.qmCustomer.SingleOrDefault(customer => customer.CustomerID == ticketModel.CustomerID).Name + " " + context.qmCustomer.SingleOrDefault(customer => customer.CustomerID == ticketModel.CustomerID).Surname;
                            }
                            myViewModel.ReportDtos.Add(reportDto);
                        }
                        // Returns before the logging block below, so quick reports leave no
                        // qmReportLog row.
                        return View("QuickReport", myViewModel);
                    }
                    else if (type == "Advanced")
                    {
                        // Each direct child Element of the root becomes one GenericDTO, in
                        // document order. The Type, Left, Top, Width and Height attributes must
                        // all be present, or reading Value throws. Their values are kept as
                        // strings.
                        var elements = XElement.Parse(report.ReportXaml).Elements("Element");
                        foreach (var element in elements)
                        {
                            var genericDto = new GenericDTO();
                            genericDto.Type = element.Attribute("Type").Value;
                            genericDto.Left= element.Attribute("Left").Value;
                            genericDto.Top= element.Attribute("Top").Value;
                            genericDto.Width= element.Attribute("Width").Value;
                            genericDto.Height= element.Attribute("Height").Value;

                            // A Branch's tickets are loaded only if no ticket of that branch is in
                            // the list yet, so a branch shared by several elements is queried
                            // once. Unlike the Quick path, this query has no date or status
                            // filter. A branch that has no tickets is queried again each time it
                            // appears.
                            if (element.Element("Branches") !=null)
                            {
                                foreach(var item in element.Element("Branches").Elements("Branch"))
                                {
                                    var itemId = Convert.ToInt32(item.Value);
                                    var qmBranch = context.qmBranch.SingleOrDefault(x => x.BranchID == itemId);
                                    if(!myViewModel.Tickets.Any(x=>x.BranchID==itemId))
                                        myViewModel.Tickets.AddRange(context.qmTicket.Where(x => x.BranchID == itemId));
                                    genericDto.Branches.Add(qmBranch);
                                }
                            }
                            if(genericDto.Type=="Text")
                            {
                                genericDto.ReportType = "MenuType == MenuType.Category ? '/category/' : ''";
                                genericDto.ReportType = "MenuType == MenuType.Post || MenuType = MenuType.StaticUrl ? '/' : ''";
                                genericDto.ReportType = "MenuType == MenuType.Tag ? '/tag/' : ''";
                            }
                            // A Field element reads ReportType from its ReportType child. Its
                            // property name and type come from the Property and PropertyType
                            // children of its first Properties element.
                            if(genericDto.Type == "Field")
                            {
                                genericDto.ReportType = element.Element("ReportType").Value;
                                genericDto.Property.PropertyName = element.Elements("Properties").ElementAt(0).Element("Property").Value;
                                genericDto.Property.PropertyType = element.Elements("Properties").ElementAt(0).Element("PropertyType").Value;
                                // Each Detail's Id is handled once for every branch of the
                                // element. With three branches, an appointment is fetched three
                                // times and appears three times in Appointments, and the other
                                // lists below fill the same way. An element without branches adds
                                // nothing for its details.
                                foreach (var detail in element.Element("Details").Elements("Detail"))
                                {
                                    var itemId = Convert.ToInt32(detail.Element("Id").Value);
                                    for (int i = 0; i < genericDto.Branches.Count; i++)
                                    {
                                        // Appointment figures pass "AppointmentID" as the column
                                        // GetFigure filters on, together with the current branch
                                        // and the requested period.
                                        if (genericDto.ReportType == "Appointment")
                                        {
                                            var appointment = context.qmAppointment.SingleOrDefault(x => x.AppointmentID == itemId);
                                            genericDto.Appointments.Add(appointment);
                                            // An appointment name is appended to Detail.Name,
                                            // followed by a comma, once (on the first branch) and
                                            // only when the property name does not already
                                            // contain it.
                                            if (i == 0 && !genericDto.Property.PropertyName.Contains(appointment.ApointmentName))
                                                genericDto.Detail.Name = string.Concat(genericDto.Detail.Name, appointment.ApointmentName, ",");
                                            if (genericDto.Property.PropertyName == "TotalTicket")
                                            {
                                                if (genericDto.Property.PropertyType == "Count" || genericDto.Property.PropertyType == "Normal")
                                                {
                                                    // GetFigure returns an object whose runtime type
                                                    // depends on the property. Counts and percentages
                                                    // are unboxed to double here, and MinimumProcessTime
                                                    // is unboxed to TimeSpan below. Each call is limited
                                                    // to one branch and to the requested period.
                                                    genericDto.PropertyNames.TotalTicket += (double)GetFigure<qmTicket>("AppointmentID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                }
                                                else if (genericDto.Property.PropertyType == "Percentage")
                                                {
                                                    object value = GetFigure<qmTicket>("AppointmentID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                    genericDto.PropertyNames.TotalTicket += (double)value;
                                                    // On the last branch only, a positive percentage
                                                    // total is cut to two decimals rather than rounded:
                                                    // 3.14159 becomes 3.14, 12.3456 becomes 12.34, and
                                                    // 50 or 2.5 stay as they are. Earlier branches keep
                                                    // adding the full value.
                                                    if (i == genericDto.Branches.Count - 1 && genericDto.PropertyNames.TotalTicket > 0)
                                                        genericDto.PropertyNames.TotalTicket =
                                                            (double)(Math.Truncate((decimal)genericDto.PropertyNames.TotalTicket * 100) / 100);
                                                }
                                                else
                                                {
                                                    // Any other TotalTicket type counts the loaded
                                                    // tickets with this appointment id, across every
                                                    // branch loaded so far and every date. The count
                                                    // does not depend on i, so it is added once per
                                                    // branch: two branches and five matching tickets
                                                    // raise the total by 10.
                                                    genericDto.PropertyNames.TotalTicket += myViewModel.Tickets.Count(ticket => ticket.AppointmentID == itemId);
                                                }
                                            }
                                            else if (genericDto.Property.PropertyName == "Name" && i == 0)
                                            {
                                                if (genericDto.Property.PropertyType == "Normal")
                                                {
                                                    // Names are taken on the first branch only, so each
                                                    // shows once. Normal names are separated by spaces,
                                                    // CommaDelimited names by commas, and any other type
                                                    // by an HTML line break. The trailing separator is
                                                    // kept.
                                                    genericDto.PropertyNames.Name = string.Concat(genericDto.PropertyNames.Name, appointment.ApointmentName, " ");
                                                }
                                                else if (genericDto.Property.PropertyType == "CommaDelimited")
                                                {
                                                    if (genericDto.Property.PropertyName != "")
                                                        genericDto.PropertyNames.Name = string.Concat(genericDto.PropertyNames.Name, appointment.ApointmentName, ",");
                                                    else
                                                        genericDto.PropertyNames.Name += appointment.ApointmentName;
                                                }
                                                else
                                                {
                                                    genericDto.PropertyNames.Name = string.Concat(genericDto.PropertyNames.Name, appointment.ApointmentName, " </br>");
                                                }
                                            }
                                            else if (genericDto.Property.PropertyName == "CalledTicket")
                                            {
                                                // CalledTicket handles only the Count and Percentage
                                                // types; any other type leaves the figure unchanged.
                                                // The percentage is cut to two decimals on the last
                                                // branch, the same way as TotalTicket.
                                                if (genericDto.Property.PropertyType == "Count")
                                                {
                                                    genericDto.PropertyNames.CalledTicket += (double)GetFigure<qmTicket>("AppointmentID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                }
                                                else if (genericDto.Property.PropertyType == "Percentage")
                                                {
                                                    genericDto.PropertyNames.CalledTicket += (double)GetFigure<qmTicket>("AppointmentID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                    if (i == genericDto.Branches.Count - 1 && genericDto.PropertyNames.CalledTicket > 0)
                                                        genericDto.PropertyNames.CalledTicket = (double)(Math.Truncate((decimal)genericDto.PropertyNames.CalledTicket * 100) / 100);
                                                }
                                            }
                                            else if (genericDto.Property.PropertyName == "NoShowTicket")
                                            {
                                                // NoShowTicket is summed only for the Count type.
                                                if (genericDto.Property.PropertyType == "Count")
                                                {
                                                    genericDto.PropertyNames.NoShowTicket += (double)GetFigure<qmTicket>("AppointmentID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                }
                                            }
                                            else if (genericDto.Property.PropertyName == "PerformancePerc")
                                            {
                                                // PerformancePerc is summed only for the Percentage
                                                // type and cut to two decimals on the last branch.
                                                if (genericDto.Property.PropertyType == "Percentage")
                                                {
                                                    genericDto.PropertyNames.PerformancePerc += (double)GetFigure<qmTicket>("AppointmentID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                    if (i == genericDto.Branches.Count - 1 && genericDto.PropertyNames.PerformancePerc > 0)
                                                        genericDto.PropertyNames.PerformancePerc = (double)(Math.Truncate((decimal)genericDto.PropertyNames.PerformancePerc * 100) / 100);
                                                }
                                            }
                                            else if (genericDto.Property.PropertyName == "MinimumProcessTime")
                                            {
                                                // Keeps the smallest value across branches and
                                                // details, with zero meaning "not yet set". For
                                                // example, 5 min, 3 min and then 4 min leave 3 min.
                                                // Because zero is also the unset marker, 5 min, then
                                                // 0, then 4 min end at 4 min: the zero replaces 5,
                                                // and the next value replaces the zero.
                                                var minimumProcessTime = (TimeSpan)GetFigure<qmTicket>("AppointmentID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                if (genericDto.PropertyNames.MinimumProcessTime > TimeSpan.Zero)
                                                    genericDto.PropertyNames.MinimumProcessTime = minimumProcessTime < genericDto.PropertyNames.MinimumProcessTime ? minimumProcessTime : genericDto.PropertyNames.MinimumProcessTime;
                                                else if (genericDto.PropertyNames.MinimumProcessTime == TimeSpan.Zero)
                                                {
                                                    genericDto.PropertyNames.MinimumProcessTime = minimumProcessTime;
                                                }
                                            }
                                        }
                                        else if (genericDto.ReportType == "Branch")
                                        {
                                            // Branch, Customer, Segment, Terminal, User and Macro
                                            // reports only collect the entity with this id, once
                                            // per branch. An id with no row adds null.
                                            genericDto.BranchList.Add(context.qmBranch.SingleOrDefault(branch => branch.BranchID == itemId));
                                        }
                                        else if (genericDto.ReportType == "Customer")
                                        {
                                            genericDto.Customers.Add(context.qmCustomer.SingleOrDefault(customer => customer.CustomerID == itemId));
                                        }
                                        else if (genericDto.ReportType == "Service")
                                        {
                                            // Service reports compute only TotalTicket. They
                                            // follow the same type rules as appointments, but
                                            // filter on "ServiceID".
                                            var service = context.qmService.SingleOrDefault(x => x.ServiceID == itemId);
                                            genericDto.Services.Add(service);
                                            if (genericDto.Property.PropertyName == "TotalTicket")
                                            {
                                                if (genericDto.Property.PropertyType == "Count" || genericDto.Property.PropertyType == "Normal")
                                                {
                                                    genericDto.PropertyNames.TotalTicket += (double)GetFigure<qmTicket>("ServiceID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                }
                                                else if (genericDto.Property.PropertyType == "Percentage")
                                                {
                                                    object value = GetFigure<qmTicket>("ServiceID", itemId, genericDto.Property.PropertyName, genericDto.Property.PropertyType, genericDto.Branches[i].BranchID, startDate, endDate);
                                                    genericDto.PropertyNames.TotalTicket += (double)value;
                                                    if (i == genericDto.Branches.Count - 1 && genericDto.PropertyNames.TotalTicket > 0)
                                                        genericDto.PropertyNames.TotalTicket =
                                                            (double)(Math.Truncate((decimal)genericDto.PropertyNames.TotalTicket * 100) / 100);
                                                }
                                                else
                                                {
                                                    // As with appointments, this count does not depend
                                                    // on the branch, so it is added once per branch.
                                                    genericDto.PropertyNames.TotalTicket += myViewModel.Tickets.Count(ticket => ticket.ServiceID == itemId);
                                                }
                                            }
                                        }
                                        else if (genericDto.ReportType == "Segment")
                                        {
                                            genericDto.Segments.Add(context.qmSegment.SingleOrDefault(segment => segment.SegmentID == itemId));
                                        }
                                        else if (genericDto.ReportType == "Terminal")
                                        {
                                            genericDto.Terminals.Add(context.qmTerminal.SingleOrDefault(terminal => terminal.TerminalID == itemId));
                                        }
                                        else if (genericDto.ReportType == "User")
                                        {
                                            genericDto.Users.Add(context.qmUser.SingleOrDefault(user => user.UserID == itemId));
                                        }
                                        else if (genericDto.ReportType == "Macro")
                                        {
                                            genericDto.Macros.Add(context.qmMacro.SingleOrDefault(macro => macro.MacroID == itemId));
                                        }
                                    }
                                }
                                // Adds one Properties entry per Field element. Element takes the
                                // first Properties child, so the entry repeats the name and type
                                // already read into Property.
                                genericDto.Properties.Add(new Property(){PropertyName=element.Element("Properties").Element("Property").Value,PropertyType=element.Element("Properties").Element("PropertyType").Value});
                            }
                            // Every element is added in document order, whether or not it is a
                            // Field, so layout-only elements reach the view with only their
                            // attributes.
                            myViewModel.GenericDto.Add(genericDto);
                        }
                    }
                    // Reached by the Advanced path and by any type other than Quick. The user id
                    // is read from the session again; a missing session value gives 0. RequestTime
                    // is the server's local time.
                    myViewModel.Log.UserID = Convert.ToInt32(Session["MagicUser"]);
                    myViewModel.Log.ReportID = report.ReportID;
                    myViewModel.Log.RequestTime = DateTime.Now;
                    context.qmReportLog.Add(myViewModel.Log);
                    context.Entry(myViewModel.Log).State = System.Data.Entity.EntityState.Added;
                    // The log row is saved before the view is returned, so a failed save throws
                    // and the Detail view is not shown.
                    context.SaveChanges();
                    return View("Detail", myViewModel);
                }
                else
                {
                    // Either date missing from TempData sends the user to Index without touching
                    // the database.
                    return RedirectToAction("Index");
                }
            }
        }
    }
}
