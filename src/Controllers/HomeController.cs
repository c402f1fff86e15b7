/*
 * Serves the signed-in dashboard pages for a ticketing system of branches, terminals and service
 * queues, plus a single-ticket history lookup and an offline-device list. Each action opens its
 * own EvneNoEntities context, reads the user id from Session["MagicUser"], queries tables, and
 * hands results to its view only through ViewBag. The two live-dashboard actions build the same
 * set of ViewBag entries in the same order, limited to the branches linked to the user in
 * qmUserBranch. TicketHistory merges print, call, end, transfer and park events into one list
 * ordered by timestamp.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.XTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// All actions are marked IsLogged and share no fields, so each request rebuilds its data from
    /// the database.
    /// </summary>
    public class HomeController : Controller
    {
        [IsLogged]
        public ActionResult Index()
        {
            
            return View();
        }


        /// <summary>
        /// Builds the full dashboard. Tickets, transfers, branch totals and terminal rows are all
        /// limited to the user's branches, and the context is disposed before the view renders.
        /// </summary>
        [IsLogged]
        public ActionResult LiveDashboard()
        {
            // The context lives only inside this block, so every list handed to ViewBag is
            // materialized with ToList or copied into a List before the block ends.
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Convert.ToInt32 of a missing session value gives 0, which makes Find return null
                // for LogUser.
                int UserID = Convert.ToInt32(Session["MagicUser"]);
                qmUser LogUser = db.qmUser.Find(UserID);
                // Requires the user and a matching role row to exist, because the name is read
                // straight off SingleOrDefault's result.
                var roleName = db.qmUserRole.SingleOrDefault(role => role.UserRoleID == LogUser.UserRoleID).UserRoleName;

                // Users whose role name is exactly "Hard Terminal" never see the dashboard and are
                // sent to the WebTerminal index.
                if (roleName == "Hard Terminal")
                    return RedirectToAction("Index", "WebTerminal");


                var userBranches = db.qmUserBranch.Where(x => x.UserID == UserID).ToList();


                // Matching Day, Month and Year of DateTime.Now separately keeps only tickets
                // printed on the server's current calendar date. The whole day is then loaded into
                // memory and filtered there.
                var AllTickets = db.qmTicket.Where(x => x.PrintTime.Day == DateTime.Now.Day
                                                        && x.PrintTime.Month == DateTime.Now.Month
                                                          && x.PrintTime.Year == DateTime.Now.Year).ToList();

                var Tickets = new List<qmTicket>();
                // Tickets from every linked branch are appended in turn. A branch linked to the
                // user twice would add its tickets twice.
                foreach (var item in userBranches)
                {
                    Tickets.AddRange(AllTickets.Where(x => x.BranchID == item.BranchID));
                }

                ViewBag.TodayTicket = Tickets;

                List<qmTransferService> TransferList = new List<qmTransferService>();
                foreach (var item in Tickets)
                {
                    // Runs one query per ticket of the day, collecting service-transfer rows in
                    // the same order as Tickets.
                    TransferList.AddRange(db.qmTransferService.Where(x => x.TicketID == item.TicketID).ToList());
                }

                ViewBag.TransferList = TransferList;

                List<int> TicketCounts = new List<int>();

                // Yields 25 counts, where index i holds the tickets printed during hour i.
                // DateTime.Hour only runs from 0 to 23, so the last entry is 0.
                for (int i = 0; i <= 24; i++)
                {
                    int ticketsInHour = Tickets.Where(x => x.PrintTime.Hour == i).Count();

                    TicketCounts.Add(ticketsInHour);
                }

                ViewBag.TicketCounts = TicketCounts;
                List<qmService> ServiceList = new List<qmService>();
                // Every service is loaded regardless of branch.
                ServiceList.AddRange(db.qmService.ToList());
                ViewBag.ServiceList = ServiceList;

                List<TicketCountPerBranch> ticketCountsPerBranch = new List<TicketCountPerBranch>();


                List<qmBranch> branches = new List<qmBranch>();
                foreach (qmUserBranch userBranch in userBranches)
                {
                    // Branches follow the order of the user's qmUserBranch rows.
                    branches.Add(db.qmBranch.Find(userBranch.BranchID));
                }


                // All connection rows are loaded once and reused both for the per-branch terminal
                // counts and for the latest-terminals list.
                var onlineterminals = db.qmTerminalConnection.ToList();
                foreach (qmBranch branch in branches)
                {
                    // Counts every ticket of the branch across all dates, not just today's
                    // Tickets.
                    int TicketCount = db.qmTicket.Where(x => x.BranchID == branch.BranchID).Count();
                    int TerminalCount = 0;

                    // Counts connection rows whose terminal belongs to this branch, so a terminal
                    // with two connection rows adds 2. Each row costs one Find, repeated for every
                    // branch.
                    foreach (qmTerminalConnection connection in onlineterminals)
                    {
                        qmTerminal connectedTerminal = db.qmTerminal.Find(connection.TerminalID);
                            if (connectedTerminal.BranchID == branch.BranchID)
                        {
                            TerminalCount = TerminalCount + 1;
                        }
                    }

                    ticketCountsPerBranch.Add(new TicketCountPerBranch()
                    {
                        BranchName = branch.BranchName,
                        TerminalCount = TerminalCount,
                        TicketCount = TicketCount
                    });

                }
                ViewBag.TicketCountsPerBranch = ticketCountsPerBranch;

                List<LatestTerminals> latestTerminals = new List<LatestTerminals>();

                // Takes the 10 newest connections across all branches by descending id before the
                // branch filter. If only 3 of those 10 belong to the user's branches, the view
                // gets 3 rows.
                var TerminalConnections = onlineterminals.OrderByDescending(x => x.TerminalConnectionID).Take(10).ToList();
                foreach (var item in TerminalConnections)
                {
                    qmTerminal terminal = db.qmTerminal.Find(item.TerminalID);
                    // The terminal's BranchID is converted to int for Find, and the terminal and
                    // branch must both exist.
                    qmBranch onlinebranch = db.qmBranch.Find(Convert.ToInt32(terminal.BranchID));
                    // Keeps the row only when at least one of the user's qmUserBranch rows has
                    // this branch id.
                    if (userBranches.Where(x=>x.BranchID == onlinebranch.BranchID).Count() > 0)
                    {
                        latestTerminals.Add(new LatestTerminals()
                        {
                            BranchName = onlinebranch.BranchName,
                            TerminalName = terminal.TerminalName
                        });

                    }

                }
                ViewBag.LatestTerminals = latestTerminals;

                ViewBag.Branches = branches;

                List<MostCalledTerminal> MostCalled = new List<MostCalledTerminal>();


                // Collects every terminal of the user's branches, whether or not it is connected.
                var AllTerminals = new List<qmTerminal>();
                foreach (var item in userBranches)
                {
                    AllTerminals.AddRange(db.qmTerminal.Where(x => x.BranchID == item.BranchID).ToList());
                }

                foreach (var Terminal in AllTerminals)
                {

                    // Counts tickets this terminal called on the current calendar date. This is
                    // the TicketCount shown for each terminal.
                    int TicketCount = db.qmTicket.Where(x => x.CalledTerminalID == Terminal.TerminalID
                                                                   && x.CallingTime.Value.Day == DateTime.Now.Day
                                                                   && x.CallingTime.Value.Month == DateTime.Now.Month
                                                                   && x.CallingTime.Value.Year == DateTime.Now.Year).Count();



                    qmBranch TerminalBranch = db.qmBranch.Find(Terminal.BranchID);

                    // The connection row with the highest id counts as the terminal's latest
                    // login, and its UserID names the user shown.
                    qmTerminalConnection loginattempt = db.qmTerminalConnection.Where(x => x.TerminalID == Terminal.TerminalID).OrderByDescending(x => x.TerminalConnectionID).FirstOrDefault();
                    string logindetails = "";
                    if (loginattempt != null)
                    {


                        qmUser lastloginuser = db.qmUser.Find(loginattempt.UserID);
                        logindetails = lastloginuser.Username;
                    }
                    else
                    {
                        // With no connection row, LoginUser holds an HTML badge string instead of
                        // a username, so the view receives markup in that field.
                        logindetails =  "<span class='badge badge-danger badge-icon'><i class='fa fa-remove' aria-hidden='true'></i><span>Offline</span></span>";
                    }
                    
                    MostCalled.Add(new MostCalledTerminal()
                    {
                        BranchName = TerminalBranch.BranchName,
                        TerminalName = Terminal.TerminalName,
                        TicketCount = TicketCount,
                        LoginUser = logindetails
                    });
                }

                ViewBag.MostCalled = MostCalled;




            }
            return View();
        }


        /// <summary>
        /// Repeats LiveDashboard step for step, producing the same ViewBag keys, and renders its
        /// own view. A change to one action's data needs the same change here to keep both views
        /// consistent.
        /// </summary>
        [IsLogged]
        public ActionResult LiveDashboardContent()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                int UserID = Convert.ToInt32(Session["MagicUser"]);
                qmUser LogUser = db.qmUser.Find(UserID);
                // Needs the same preconditions as LiveDashboard: a valid session user id and an
                // existing role row.
                var roleName = db.qmUserRole.SingleOrDefault(role => role.UserRoleID == LogUser.UserRoleID).UserRoleName;

                if (roleName == "Hard Terminal")
                    return RedirectToAction("Index", "WebTerminal");

                var userBranches = db.qmUserBranch.Where(x => x.UserID == UserID).ToList();



                // Same-day filter on the server clock, applied before narrowing to the user's
                // branches.
                var AllTickets = db.qmTicket.Where(x => x.PrintTime.Day == DateTime.Now.Day
                                                        && x.PrintTime.Month == DateTime.Now.Month
                                                        && x.PrintTime.Year == DateTime.Now.Year).ToList();


                var Tickets = new List<qmTicket>();
                foreach (var item in userBranches)
                {
                    Tickets.AddRange(AllTickets.Where(x => x.BranchID == item.BranchID));
                }

                ViewBag.TodayTicket = Tickets;

                List<qmTransferService> TransferList = new List<qmTransferService>();
                foreach (var item in Tickets)
                {
                    TransferList.AddRange(db.qmTransferService.Where(x => x.TicketID == item.TicketID).ToList());
                }

                ViewBag.TransferList = TransferList;

                List<int> TicketCounts = new List<int>();

                // 25 hourly slots again, with the last one always 0.
                for (int i = 0; i <= 24; i++)
                {
                    int ticketsInHour = Tickets.Where(x => x.PrintTime.Hour == i).Count();

                    TicketCounts.Add(ticketsInHour);
                }

                ViewBag.TicketCounts = TicketCounts;
                List<qmService> ServiceList = new List<qmService>();
                ServiceList.AddRange(db.qmService.ToList());
                ViewBag.ServiceList = ServiceList;

                List<TicketCountPerBranch> ticketCountsPerBranch = new List<TicketCountPerBranch>();


                List<qmBranch> branches = new List<qmBranch>();
                foreach (qmUserBranch userBranch in userBranches)
                {
                    branches.Add(db.qmBranch.Find(userBranch.BranchID));
                }

                // Connection rows are reused for branch terminal counts and for the 10 latest
                // connections below.
                var onlineterminals = db.qmTerminalConnection.ToList();
                foreach (qmBranch branch in branches)
                {
                    int TicketCount = db.qmTicket.Where(x => x.BranchID == branch.BranchID).Count();
                    int TerminalCount = 0;
                    
                     
                    foreach (qmTerminalConnection connection in onlineterminals)
                        {
                            qmTerminal connectedTerminal = db.qmTerminal.Find(connection.TerminalID);
                            if (connectedTerminal.BranchID == branch.BranchID)
                            {
                                TerminalCount = TerminalCount + 1;
                            }
                        }

                    ticketCountsPerBranch.Add(new TicketCountPerBranch()
                        {
                            BranchName = branch.BranchName,
                            TerminalCount = TerminalCount,
                            TicketCount = TicketCount
                        });
                    
                }
                ViewBag.TicketCountsPerBranch = ticketCountsPerBranch;

                List<LatestTerminals> latestTerminals = new List<LatestTerminals>();

                // The newest 10 connections are taken first and then filtered by branch, so fewer
                // than 10 rows can result.
                var TerminalConnections = onlineterminals.OrderByDescending(x => x.TerminalConnectionID).Take(10).ToList();
                foreach (var item in TerminalConnections)
                {
                    qmTerminal terminal = db.qmTerminal.Find(item.TerminalID);
                    qmBranch onlinebranch = db.qmBranch.Find(Convert.ToInt32(terminal.BranchID));
                    if (userBranches.Where(x => x.BranchID == onlinebranch.BranchID).Count() > 0)
                    {
                        latestTerminals.Add(new LatestTerminals()
                        {
                            BranchName = onlinebranch.BranchName,
                            TerminalName = terminal.TerminalName
                        });

                    }

                }
                ViewBag.LatestTerminals = latestTerminals;

                ViewBag.Branches = branches;

                List<MostCalledTerminal> MostCalled = new List<MostCalledTerminal>();

                var AllTerminals = new List<qmTerminal>();
                foreach (var item in userBranches)
                {
                    AllTerminals.AddRange(db.qmTerminal.Where(x => x.BranchID == item.BranchID).ToList());
                }

                foreach (var Terminal in AllTerminals)
                {

                    int TicketCount = db.qmTicket.Where(x => x.CalledTerminalID == Terminal.TerminalID
                                                                   && x.CallingTime.Value.Day == DateTime.Now.Day
                                                                   && x.CallingTime.Value.Month == DateTime.Now.Month
                                                                   && x.CallingTime.Value.Year == DateTime.Now.Year).Count();



                    qmBranch TerminalBranch = db.qmBranch.Find(Terminal.BranchID);

                    // A terminal with no connection row gets the Offline badge markup as its
                    // LoginUser.
                    qmTerminalConnection loginattempt = db.qmTerminalConnection.Where(x => x.TerminalID == Terminal.TerminalID).OrderByDescending(x => x.TerminalConnectionID).FirstOrDefault();
                    string logindetails = "";
                    if (loginattempt != null)
                    {


                        qmUser lastloginuser = db.qmUser.Find(loginattempt.UserID);
                        logindetails = lastloginuser.Username;
                    }
                    else
                    {
                        logindetails = "<span class='badge badge-danger badge-icon'><i class='fa fa-remove' aria-hidden='true'></i><span>Offline</span></span>";
                    }

                    MostCalled.Add(new MostCalledTerminal()
                    {
                        BranchName = TerminalBranch.BranchName,
                        TerminalName = Terminal.TerminalName,
                        TicketCount = TicketCount,
                        LoginUser = logindetails
                    });
                }

                ViewBag.MostCalled = MostCalled;




            }
            return View();
        }


        /// <summary>
        /// Finds one ticket by print date, prefix, number and branch, then lists its events in time
        /// order. Model binding must supply all four parameters because none is nullable.
        /// </summary>
        [IsLogged]
        public ActionResult TicketHistory(DateTime txtDate, string txtPrefix, int TicketNumber, int BranchID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {


                // Only the date part of txtDate is compared, so any time of day in the argument
                // finds the same ticket. FirstOrDefault keeps the first match if several share the
                // key.
                qmTicket Ticket = db.qmTicket.Where(x => x.PrintTime.Year == txtDate.Year
                                                      && x.PrintTime.Month == txtDate.Month
                                                        && x.PrintTime.Day == txtDate.Day).Where(x => x.TicketPrefix == txtPrefix
                                                                     && x.TicketNumber == TicketNumber).Where(x => x.BranchID == BranchID).FirstOrDefault();


                List<TicketTrack> history = new List<TicketTrack>();

                if (Ticket != null)
                {
                    // An empty terminal is only a default. It is replaced when the ticket has a
                    // called terminal and read only in that branch.
                    qmTerminal CalledTerminal = new qmTerminal();

                    if (Ticket.CalledTerminalID != null)
                    {
                        CalledTerminal = db.qmTerminal.Find(Ticket.CalledTerminalID);
                    }


                    List<qmTransfer> Transfers = db.qmTransfer.Where(x => x.TicketID == Ticket.TicketID).ToList();

                    List<qmTransferService> TransferServices = db.qmTransferService.Where(x => x.TicketID == Ticket.TicketID).ToList();

                    // qmTicketHistory rows are treated as park events for this ticket, each with a
                    // start time and an optional end time.
                    List<qmTicketHistory> ParkList = db.qmTicketHistory.Where(x => x.TicketID == Ticket.TicketID).ToList();


                    //Print Oldu
                    history.Add(new TicketTrack() { Action = "Print", ActionIcon = "fa fa-print", ActionTime = new TimeSpan(Ticket.PrintTime.Ticks), TicketID = Ticket.TicketID });

                    //Eğer çağrılmadıysa
                    if (Ticket.CalledTerminalID == null)
                    {
                        // A pending state is stamped with the current time, so it sorts after
                        // every past event in the final ordering.
                        history.Add(new TicketTrack() { Action = "Not Called", ActionIcon = "fa fa-ticket", ActionTime = new TimeSpan(DateTime.Now.Ticks), TicketID = Ticket.TicketID });

                    }
                    else
                    {
                        // Requires CallingTime to have a value whenever CalledTerminalID is set.
                        history.Add(new TicketTrack() { Action = "Call (" + CalledTerminal.TerminalName + ")", ActionIcon = "fa fa-bell", ActionTime = new TimeSpan(Ticket.CallingTime.Value.Ticks), TicketID = Ticket.TicketID });

                        if (Ticket.EndTime != null)
                        {
                            // ActionTime wraps the full DateTime tick count in a TimeSpan, so
                            // ordering by Ticks is plain chronological order across dates.
                            history.Add(new TicketTrack() { Action = "End", ActionIcon = "fa fa-remove", ActionTime = new TimeSpan(Ticket.EndTime.Value.Ticks), TicketID = Ticket.TicketID });

                        }
                        else
                        {
                            // An unfinished call is stamped with now and sorts last, like "Not
                            // Called".
                            history.Add(new TicketTrack() { Action = "Not Ended", ActionIcon = "fa fa-remove", ActionTime = new TimeSpan(DateTime.Now.Ticks), TicketID = Ticket.TicketID });
                        }
                    }


                    foreach (qmTransfer Transfer in Transfers)
                    {
                        qmTerminal TransferTerminal = db.qmTerminal.Find(Transfer.TransferTerminalID);

                        // Transfer times are added to midnight of the print day. A TransferTime of
                        // 10:15 places the event at 10:15 on the ticket's print date.
                        history.Add(new TicketTrack() { Action = "Transfer Terminal (" + TransferTerminal.TerminalName + ")", ActionIcon = "fa fa-terminal", ActionTime = new TimeSpan(Ticket.PrintTime.Date.Ticks + Transfer.TransferTime.Ticks), TicketID = Ticket.TicketID });

                        // TransferCallTime must have a value, and the terminal must exist. Each
                        // transfer adds two rows, the transfer and its call.
                        history.Add(new TicketTrack() { Action = "Call (" + TransferTerminal.TerminalName + ")", ActionIcon = "fa fa-bell", ActionTime = new TimeSpan(Ticket.PrintTime.Date.Ticks + Transfer.TransferCallTime.Value.Ticks), TicketID = Ticket.TicketID });

                    }


                    foreach (qmTransferService serviceTransfer in TransferServices)
                    {
                        // The service is found through the transfer's segment, and both Finds must
                        // succeed.
                        qmService TransferService = db.qmService.Find(db.qmSegment.Find(serviceTransfer.TransferSegmentID).ServiceID);
                        qmTerminal serviceTransferTerminal = db.qmTerminal.Find(serviceTransfer.CalledTerminalID);

                        history.Add(new TicketTrack() { Action = "Transfer Service (" + TransferService.ServiceName + ")", ActionIcon = "fa fa-list", ActionTime = new TimeSpan(Ticket.PrintTime.Date.Ticks + serviceTransfer.TransferTime.Ticks), TicketID = Ticket.TicketID });

                        // The call time is again an offset from the print day's midnight. This row
                        // is named after the terminal that called the ticket, not the transfer
                        // target.
                        history.Add(new TicketTrack() { Action = "Call (" + serviceTransferTerminal.TerminalName + ")", ActionIcon = "fa fa-bell", ActionTime = new TimeSpan(Ticket.PrintTime.Date.Ticks + serviceTransfer.TransferCallTime.Value.Ticks), TicketID = Ticket.TicketID });


                    }

                    // Park start and end times are full timestamps used as they are, with no
                    // print-date offset.
                    foreach (qmTicketHistory park in ParkList)
                    {
                        qmTerminal Terminal = db.qmTerminal.Find(park.TerminalID);
                        history.Add(new TicketTrack() { Action = "Parked (" + Terminal.TerminalName + ")", ActionIcon = "fa fa-pause", ActionTime = new TimeSpan(park.ActionTime.Ticks), TicketID = Ticket.TicketID });

                        // A park with an end time also records the re-call at that moment. An open
                        // park adds only the "Parked" row.
                        if (park.ActionEndTime != null)
                            history.Add(new TicketTrack() { Action = "Call (" + Terminal.TerminalName + ")", ActionIcon = "fa fa-bell", ActionTime = new TimeSpan(park.ActionEndTime.Value.Ticks), TicketID = Ticket.TicketID });

                    }

                }
                else
                {
                    // An unknown ticket yields a single "Not Found" row with TicketID 0, so the
                    // view always gets at least one entry.
                    history.Add(new TicketTrack() { Action = "Not Found", ActionIcon = "fa fa-remove", ActionTime = new TimeSpan(DateTime.Now.Ticks), TicketID = 0 });

                }




                // Sorting here interleaves print, call, transfer and park rows by time, whatever
                // order they were added in.
                ViewBag.History = history.OrderBy(x => x.ActionTime.Ticks).ToList();


            }

            return View();
        }

        /// <summary>
        /// Lists kiosks and digital signage devices that have no connection row.
        /// </summary>
        [IsLogged]
        public ActionResult OfflineDevices()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmKiosk> OfflineKiosk = new List<qmKiosk>();
                List<qmDigitalSignage> OfflineDS = new List<qmDigitalSignage>();
                List<qmKiosk> AllKiosk = db.qmKiosk.ToList();
                List<qmDigitalSignage> AllDS = db.qmDigitalSignage.ToList();
                // Connection rows are split by their DeviceType string. DeviceID is then compared
                // with kiosk ids in one list and signage ids in the other, so equal ids of
                // different device types never collide.
                List<qmConnection> AllKioskConnection = db.qmConnection.Where(x => x.DeviceType == "Kiosk").ToList();
                List<qmConnection> AllDSConnection = db.qmConnection.Where(x => x.DeviceType == "Digital Signage").ToList();
                List<qmBranch> Branches = db.qmBranch.ToList();
                foreach (var kiosk in AllKiosk)
                {
                    // Any matching row counts as online, however many exist. A device is offline
                    // only when no row matches.
                    qmConnection conn = AllKioskConnection.Where(x => x.DeviceID == kiosk.KioskID).FirstOrDefault();
                    if (conn == null)
                    {
                        OfflineKiosk.Add(kiosk);
                    }
                }
                foreach (var ds in AllDS)
                {
                    qmConnection conn = AllDSConnection.Where(x => x.DeviceID == ds.DigitalSignageID).FirstOrDefault();
                    if (conn == null)
                    {
                        OfflineDS.Add(ds);
                    }
                }
                ViewBag.OfflineKiosk = OfflineKiosk;
                ViewBag.OfflineDS = OfflineDS;
                // Every branch is passed unfiltered, not only the user's branches.
                ViewBag.Branches = Branches;

            }
                return View();
        }
    }
}
