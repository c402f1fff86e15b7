/*
 * Runs the operator side of a ticket queue: an operator picks a terminal, the Terminal action
 * closes stale waiting tickets as no-shows and loads transfer targets, and the partial views then
 * list waiting, called, parked and online data. The waiting list comes from MacroNextTicket, which
 * reads the terminal's macro XML line by line and merges four kinds of source: terminal transfers,
 * segment transfers, oldest-first queues, and count-based "Advance" quotas. TransferToTerminal and
 * TransferToService write the qmTransfer and qmTransferService rows that the macro's TT and ST
 * lines later read while their TransferCalled is null. Each action opens its own short-lived
 * EvneNoEntities context, and results reach the views only through ViewBag.
 */
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.XTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;

namespace Dorrabex.EvneNo.Web.Controllers
{
    /// <summary>
    /// Holds no fields, so actions share nothing between requests except the database and the
    /// session value read in Terminal.
    /// </summary>
    public class VirtualTerminalController : Controller
    {
        [IsLogged]

        public ActionResult Index()
        {
            // The operator's terminal is picked by matching the caller's remote address; if
            // several terminals share that address, the first returned wins.
            string myip = Request.ServerVariables["REMOTE_ADDR"];
            qmTerminal myterminal;
            using(EvneNoEntities context = new EvneNoEntities())
            {
                myterminal = context.qmTerminal.Where(x => x.IPAddress == myip).FirstOrDefault();

                // With no match, ViewBag.selectedterminal stays unset, so the view must handle its
                // absence and let the operator choose from the branch list.
                if (myterminal != null)
                {
                    ViewBag.selectedterminal = myterminal;
                }
                var branches = context.qmBranch.ToList();
                ViewBag.branches = branches;
            }
           
            return View();
        }
        public ActionResult GetTerminals(int BranchID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
            // Gives an empty list when the branch has no terminals, so the view renders no options
            // rather than failing.
            var terminals = context.qmTerminal.Where(x => x.BranchID == BranchID).ToList();
                ViewBag.data = terminals;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]

        public ActionResult Terminal(FormCollection collection)
        {
            qmTerminal terminal = new qmTerminal();
            string terminalId = collection.Get("lstTerminal");
            ViewBag.TerminalID = terminalId;

            // Requires the "MagicUser" session value; if it is absent, ToString on null throws
            // before any database work.
            string userId = HttpContext.Session["MagicUser"].ToString();

            ViewBag.UserID = userId;

            bool reset = false;
            List<qmTicket> AllTickets = new List<qmTicket>();
            using (EvneNoEntities context = new EvneNoEntities())
            {
                terminal = context.qmTerminal.Find(Convert.ToInt32(terminalId));

                List<qmService> services = new List<qmService>();

                services = context.qmService.ToList();
                TimeSpan servicetime;
                // Gets the current time of day to the minute by formatting and parsing it back; if
                // the parse fails, servicetime stays at TimeSpan.Zero, and no reset condition can
                // hold for non-negative reset times.
                TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out servicetime);
                
                foreach (var service in services)
                {

                    // The newest ticket of each service shows whether today's reset has already
                    // happened. Services that have never issued a ticket are skipped.
                    var lastticket = context.qmTicket.Where(x => x.ServiceID == service.ServiceID).OrderByDescending(y => y.PrintTime).FirstOrDefault();

                    if (lastticket != null)
                    {
                        DateTime lastticketdispensertime = lastticket.PrintTime;
                        // Either reset time can trigger. Example: ResetTime 12:00, now 12:30,
                        // newest ticket printed today at 11:50: 12:30 > 12:00 and 11:50 < 12:00,
                        // so the service resets. Once a ticket is printed after 12:00, the second
                        // test fails and the sweep stops repeating.
                        if ((servicetime > service.ResetTime && lastticketdispensertime < DateTime.Today + service.ResetTime) || (servicetime > service.Reset2Time && lastticketdispensertime < DateTime.Today + service.Reset2Time))
                        {
                            // Takes every ticket of the service that no terminal has called,
                            // whatever its print time.
                            AllTickets.AddRange(context.qmTicket.Where(x => x.ServiceID == service.ServiceID && x.CalledTerminalID == null).ToList());
                            reset = true;

                        }
                    }



                }

                // Also sweeps uncalled tickets from earlier days for all services, even when no
                // reset time was crossed.
                AllTickets.AddRange( context.qmTicket.Where(x => x.PrintTime < DateTime.Today).Where(z=> z.CalledTerminalID == null));




            }

            List<qmSegment>  segments = new List<qmSegment>();
            List<qmTerminal> terminals = new List<qmTerminal>();
            using (EvneNoEntities context = new EvneNoEntities())
            {

                // The swept tickets were loaded by the first, now disposed context, so each is
                // attached to this one by setting its state to Modified, which writes all its
                // columns.
                foreach ( qmTicket item in AllTickets)
                {
                    item.CalledTerminalID = Convert.ToInt32(terminalId);
                    item.CallingTime = DateTime.Now;
                    // Setting CallingTime, CalledTerminalID and NoShow removes the ticket from
                    // GetTicket's waiting queries. Because it now counts as called, it can also
                    // appear in the Advance line's recent-call window.
                    item.NoShow = true;
                                        
                    context.Entry(item).State = EntityState.Modified;
                    // Saving inside the loop makes each ticket a separate database write.
                    context.SaveChanges();
                   
                }

              // One transfer rule group serves two target kinds: rows with IsTerminal false hold a
              // segment id in TransferID, and rows with IsTerminal true hold a terminal id.
              var transferrules = context.qmTransferRule.Where(x => x.TransferRuleGroupID == terminal.TransferRuleGroupID).Where(x=> x.IsTerminal == false).ToList();
              var transferterminals = context.qmTransferRule.Where(x => x.TransferRuleGroupID == terminal.TransferRuleGroupID).Where(x => x.IsTerminal == true).ToList();

                foreach (var item in transferrules)
                {
                    // Find returns null for a missing id, and that null is added to the list as
                    // is.
                    segments.Add(context.qmSegment.Find(item.TransferID));
                }

                foreach (var item in transferterminals)
                {
                    terminals.Add(context.qmTerminal.Find(item.TransferID));
                }
            }

            ViewBag.terminals = terminals;
            ViewBag.segments = segments;

            if(reset == false)
            {
                // Tells the view whether at least one service crossed a reset time during this
                // request.
                ViewBag.ResetDone = false;
            }
            else
            {
                ViewBag.ResetDone = true;
            }

            return View();
        }
           /// <summary>
           /// Resolves a terminal's macro in two lookups, terminal then MacroID. The macro is
           /// returned after its context is disposed, so callers should rely only on its scalar
           /// fields such as XMLField.
           /// </summary>
           private qmMacro GetMacroByTerminal(int TerminalID)
            {
                using (EvneNoEntities context = new EvneNoEntities())
                {
                    var thisterminal = context.qmTerminal.Find(TerminalID);


                    var thismacro = context.qmMacro.Find(thisterminal.MacroID);


                    return thismacro;

                }           
            }

            /// <summary>
            /// Finds the segment a ticket belongs to, trying the prefix first. Example: service 3,
            /// prefix "B", number 105: a service-3 segment with prefix "B" wins; otherwise it takes
            /// the service-3 segment whose start and finish numbers enclose 105. It returns 0 when
            /// neither matches.
            /// </summary>
            private int ReturnTicketSegment(int ServiceID, int TicketNumber, string TicketPrefix)
            {
                qmSegment segment = new qmSegment();

                using (EvneNoEntities context = new EvneNoEntities())
                {
                 segment = context.qmSegment.Where(x => x.SegmentPrefix == TicketPrefix).Where(y => y.ServiceID == ServiceID).FirstOrDefault();
                if(segment == null)
                {
                    segment = context.qmSegment.Where(x => x.TicketStartNumber <= TicketNumber).Where(t => t.TicketFinishNumber >= TicketNumber).Where(y => y.ServiceID == ServiceID).FirstOrDefault();
                }

                
                }

                return segment == null ? 0 : segment.SegmentID;

            }

           /// <summary>
           /// Builds a terminal's waiting list by reading each "line" element of its macro XML in
           /// document order, appending matches to one result list. The final list drops nulls and
           /// repeats, and keeps the order in which tickets were first added.
           /// </summary>
           public List<qmTicket> MacroNextTicket(int  TerminalID)
            {
                qmMacro macro = this.GetMacroByTerminal(TerminalID);

                List<qmTicket> result = new List<qmTicket>();
                List<qmTicket> FIFOTicketList = new List<qmTicket>();



                foreach (var macrooperation in XElement.Parse(macro.XMLField).Elements("line"))
                {
                    if (macrooperation.Attribute("type").Value == "TT")
                    {

                        // A TT argument of 0 means transfers addressed to this terminal; any other
                        // value names another terminal whose incoming transfers are read instead.
                        var TTID = Convert.ToInt32(macrooperation.Element("argument").Value);
                        if (TTID == 0)
                        {
                            using (EvneNoEntities context = new EvneNoEntities())
                            {

                                // At most 10 transfers not yet called are read. Their order
                                // follows the database, because there is no OrderBy.
                                var transfers = context.qmTransfer.Where(x => x.TransferTerminalID == TerminalID).Where(y => y.TransferCalled == null).Take(10).ToList();

                                if (transfers.Count() > 0)
                                {
                                    foreach (var item in transfers)
                                    {

                                        var ticket = context.qmTicket.Find(item.TicketID);
                                        result.Add(ticket);

                                    }
                                }



                            }
                        }
                        else
                        {
                            using (EvneNoEntities context = new EvneNoEntities())
                            {
                                var transfers = context.qmTransfer.Where(x => x.TransferTerminalID == TTID).Where(y => y.TransferCalled == null).Take(10).ToList();

                                if (transfers.Count() > 0)
                                {
                                    foreach (var item in transfers)
                                    {
                                        var ticket = context.qmTicket.Find(item.TicketID);

                                        result.Add(ticket);

                                    }
                                }


                            }


                        }




                    }



                    // Each "st" child names a service and a segment. The query below filters
                    // segment transfers only by TransferSegmentID and TransferCalled, again capped
                    // at 10 rows.
                    if (macrooperation.Attribute("type").Value == "ST")
                    {

                        foreach (var item in macrooperation.Elements("st"))
                        {


                            var serviceid = Convert.ToInt32(item.Element("service").Value);

                            var segmentid = Convert.ToInt32(item.Element("segment").Value);

                            using (EvneNoEntities context = new EvneNoEntities())
                            {

                                var transferservices = context.qmTransferService.Where(x => x.TransferSegmentID == segmentid).Where(y => y.TransferCalled == null).Take(10).ToList();


                                if (transferservices.Count() > 0)
                                {
                                    foreach (var items in transferservices)
                                    {


                                        var ticket = context.qmTicket.Find(items.TicketID);

                                        result.Add(ticket);

                                    }



                                }


                            }


                        }

                    }

                    // Merges several service and segment queues into one oldest-first list.
                    // Example: pair A has tickets at 9:00 and 9:20 and pair B has one at 9:10,
                    // giving 9:00, 9:10, 9:20.
                    if (macrooperation.Attribute("type").Value == "FIFO")
                    {
                        List<qmTicket> tickets = new List<qmTicket>();
                        foreach (var item in macrooperation.Elements("fifo"))
                        {


                            var serviceid = Convert.ToInt32(item.Element("service").Value);

                            var segmentid = Convert.ToInt32(item.Element("segment").Value);




                            // GetTicket already returns only uncalled tickets sorted by print
                            // time, so the sort at the merge is what interleaves the pairs.
                            var ticket = GetTicket(serviceid, segmentid);

                            if (ticket.Count() > 0)

                            { 
                            tickets.AddRange(ticket.OrderBy(x => x.PrintTime));


                            }

                        }

                        tickets = tickets.OrderBy(x => x.PrintTime).ToList();

                        FIFOTicketList.AddRange(tickets);

                        result.AddRange(FIFOTicketList);


                    }




                    // Enforces a call ratio between queues. Each "ad" child gives a quota, and the
                    // quotas sum to a window size. The most recent calls in that window are
                    // charged against their queues, and only queues with quota left offer their
                    // waiting tickets.
                    if (macrooperation.Attribute("type").Value == "Advance")
                    {
                        List<AdvanceItem> AdvanceTicketList = new List<AdvanceItem>();
                        int advancecount = 0;
                        foreach (var item in macrooperation.Elements("ad"))
                        {
                            var serviceid = Convert.ToInt32(item.Element("service").Value);

                            var segmentid = Convert.ToInt32(item.Element("segment").Value);

                            var callcount = Convert.ToInt32(item.Element("count").Value);

                            advancecount = advancecount + callcount;

                            var advanceitem = new AdvanceItem
                            {
                                ServiceID = serviceid,
                                SegmentID = segmentid,
                                CallCount = callcount
                            };
                            AdvanceTicketList.Add(advanceitem);
                        }

                        using (EvneNoEntities context = new EvneNoEntities())
                        {
                            //en son çağırılan ticketları listeye eklemek zorunda
                            var calledlist = context.qmTicket.Where(x => x.CallingTime != null).Where(y => y.CalledTerminalID != null).OrderByDescending(z => z.CallingTime).Take(advancecount).ToList();

                            foreach (var item in calledlist)
                            {

                                // The segment of each recent call is worked out with
                                // ReturnTicketSegment, so tickets without a matching segment map
                                // to 0 and charge no quota.
                                var targetsegmentid = ReturnTicketSegment(item.ServiceID, Convert.ToInt32(item.TicketNumber), item.TicketPrefix);

                                var advanceitem = AdvanceTicketList.Where(x => x.ServiceID == item.ServiceID).Where(y => y.SegmentID == targetsegmentid).FirstOrDefault();

                                if (advanceitem != null)
                                {
                                    advanceitem.CallCount = advanceitem.CallCount - 1;
                                }

                            }
                        }

                        foreach (var item in AdvanceTicketList)
                        {
                            if (item.CallCount > 0)
                            {
                                var ticket = GetTicket(item.ServiceID, item.SegmentID);

                                // A queue with quota left adds all of its waiting tickets, not
                                // just as many as its remaining count.
                                result.AddRange(ticket);
                            }
                        }


                    }
                }

                // Removes the nulls that Find returns for transfer rows whose ticket no longer
                // exists.
                result.RemoveAll(item => item == null);

                return result.Distinct().ToList();
            }

            /// <summary>
            /// Renders the waiting list for a terminal. The context opened here serves only the
            /// segment and service lookups, since MacroNextTicket opens its own contexts.
            /// </summary>
            public ActionResult GetWaitingCustomers(int TerminalID)
            {

            List<qmTicket> result = new List<qmTicket>();

            using (EvneNoEntities context = new EvneNoEntities())
            {


                     result = MacroNextTicket(TerminalID);

                List < qmSegment > segmentData = new List<qmSegment>();


                foreach (var item in result)
                {
                    // This lookup needs prefix, number range and service to all match, unlike
                    // ReturnTicketSegment's fallback, so a ticket can get a null segment entry
                    // here.
                    qmSegment thissegment = context.qmSegment.Where(x => x.SegmentPrefix == item.TicketPrefix).Where(x => x.TicketStartNumber <= item.TicketNumber).Where(x => x.TicketFinishNumber >= item.TicketNumber).Where(x => x.ServiceID == item.ServiceID).FirstOrDefault();

                    // Adding one entry per ticket, nulls included, keeps ViewBag.segment aligned
                    // by index with ViewBag.data, because MacroNextTicket already returns distinct
                    // tickets.
                    segmentData.Add(thissegment);
                }


                ViewBag.segment = segmentData.ToList();
                ViewBag.service = context.qmService.ToList();

      
                ViewBag.data = result.Distinct().ToList();

                }


                return View();
            }


            /// <summary>
            /// Lists the uncalled tickets of one service and segment, oldest print time first. The
            /// segment must exist, because its SegmentPrefix is read without a null check.
            /// </summary>
            private List<qmTicket> GetTicket(int ServiceID, int SegmentID)
            {
                List<qmTicket> templist = new List<qmTicket>();

                qmService service;
                List<qmTicket> result;

                using (EvneNoEntities context = new EvneNoEntities())
                {
                     service = context.qmService.Find(ServiceID);

                    var segment = context.qmSegment.Find(SegmentID);

                    result = new List<qmTicket>();

                    // A segment with a prefix matches tickets by that prefix. A segment without
                    // one matches tickets by its start and finish numbers, inclusive at both ends.
                    if (segment.SegmentPrefix != null)
                    {

                        result = context.qmTicket.Where(x => x.ServiceID == ServiceID).Where(y => y.TicketPrefix == segment.SegmentPrefix).Where(t => t.CallingTime == null).Where(k=> k.CalledTerminalID == null).OrderBy(l => l.PrintTime).ToList();


                    }
                    else
                    {

                        result = context.qmTicket.Where(x => x.ServiceID == ServiceID).Where(y => y.TicketNumber >= segment.TicketStartNumber).Where(z => z.TicketNumber <= segment.TicketFinishNumber).Where(t => t.CallingTime == null).Where(k => k.CalledTerminalID == null).OrderBy(l => l.PrintTime).ToList();


                    }

                  

                templist = result;

            }

                return templist;
            }

            /// <summary>
            /// Shows up to the 20 latest tickets this terminal called, newest first, filtered on
            /// the day-of-month part of CallingTime.
            /// </summary>
            public ActionResult TicketHistoryView(int TerminalID)
        {
            try
            {
                List<qmTicket> list = new List<qmTicket>();
                using (EvneNoEntities context = new EvneNoEntities())
                {
                    // A null CallingTime never matches because of the CalledTerminalID filter only
                    // if the ticket was called. Any exception here is swallowed below, leaving
                    // ViewBag.history unset while the view still renders.
                    var result = context.qmTicket.Where(x => x.CalledTerminalID == TerminalID).Where(y => y.CallingTime.Value.Day == DateTime.Now.Day).OrderByDescending(y => y.CallingTime).Take(20).ToList();

                    list = result;


                }

                ViewBag.history = list;

            }
            catch(Exception ex) { }
           


            return View();
        }

        /// <summary>
        /// Shows the ticket just called along with its service, segment, macro and the terminal's
        /// waiting count. Both arguments arrive as strings and are converted here.
        /// </summary>
        public ActionResult NextCallView(string TicketID, string TerminalID)
        {
            try
            {
                using (EvneNoEntities context = new EvneNoEntities())
                {
                    // Convert.ToInt32 returns 0 for a null string, and non-numeric text throws
                    // FormatException. The catch below swallows that, and the view renders with
                    // whatever ViewBag values were already set.
                    var ticket = context.qmTicket.Find(Convert.ToInt32(TicketID));

                    var tid = TerminalID;

                    if (ticket != null)
                    {
                        ViewBag.ticket = ticket;

                        // When the ticket exists, its CalledTerminalID replaces the TerminalID
                        // argument for the waiting count and the terminal lookup.
                        tid = ticket.CalledTerminalID.ToString();

                        // The count reruns the whole macro evaluation, which means several
                        // database round trips per call.
                        ViewBag.WaitingCount = this.WaitingListCount(Convert.ToInt32(tid)).ToString();

                        var thisservice = context.qmService.Find(ticket.ServiceID);

                        ViewBag.service = thisservice.ServiceName;

                        // The segment here is matched by number range only, and a null match
                        // throws at the next line, which lands in the catch.
                        var thissegment = context.qmSegment.Where(x => x.ServiceID == ticket.ServiceID).Where(y => y.TicketStartNumber <= ticket.TicketNumber).Where(z => z.TicketFinishNumber >= ticket.TicketNumber).FirstOrDefault();

                        ViewBag.segment = thissegment.SegmentName;


                        var thisterminal = context.qmTerminal.Find(ticket.CalledTerminalID);

                        var thismacro = context.qmMacro.Find(thisterminal.MacroID);


                        ViewBag.macro = thismacro.MacroName;

                    }
                    else
                    {

                        // This placeholder ticket lets the view show "NO TICKET WAITING" in place
                        // of a real number.
                        ViewBag.ticket = new qmTicket
                        {
                            TicketNumber = 0,
                            TicketPrefix = "NO TICKET WAITING",
                        };
                        ViewBag.WaitingCount = "0";
                        ViewBag.service = "n/a";
                        ViewBag.segment = "n/a";
                        ViewBag.macro = "n/a";





                    }


                    var terminal = context.qmTerminal.Find(Convert.ToInt32(tid));



                    ViewBag.terminal = terminal;

                }
            }
            catch (Exception ex) { }
            


            return View();
        }

        /// <summary>
        /// Counts by running MacroNextTicket, so it costs exactly as much as building the full
        /// list.
        /// </summary>
        private int WaitingListCount(int TerminalID)
        {
            return this.MacroNextTicket(TerminalID).Count();
        }


        /// <summary>
        /// Lists tickets this terminal parked and has not called back from park, judged from
        /// qmTicketHistory action texts.
        /// </summary>
        public ActionResult ParkedCustomerView(int TerminalID)
        {


            using (EvneNoEntities context = new EvneNoEntities())
            {
                // With lazy loading and proxies off, the ticket objects are plain entities with no
                // navigation loading after the context closes.
                context.Configuration.LazyLoadingEnabled = false;
                context.Configuration.ProxyCreationEnabled = false;

                var parkedTickets = context.qmTicketHistory.Where(x => x.TakedAction == "Park").Where(y => y.TerminalID == TerminalID).ToList();

                List<qmTicket> templist = new List<qmTicket>();

                foreach (var item in parkedTickets)
                {
                    var thisticket = context.qmTicket.Find(item.TicketID);

                    // One "Called From Park" entry for this terminal and ticket hides every "Park"
                    // entry for that ticket. A ticket with two Park entries and no call-back is
                    // listed twice.
                    var ticketcheck = context.qmTicketHistory.Where(x => x.TakedAction == "Called From Park").Where(y => y.TerminalID == TerminalID).Where(z => z.TicketID == thisticket.TicketID).FirstOrDefault();
                    if (ticketcheck == null)
                    {
                        // Copies scalar fields into new, untracked qmTicket objects, so the view
                        // gets no related entities.
                        templist.Add(new qmTicket()
                        {
                            BranchID = thisticket.BranchID,
                            CalledTerminalID = thisticket.CalledTerminalID,
                            CallingTime = thisticket.CallingTime,
                            NoShow = thisticket.NoShow,
                            PrintTime = thisticket.PrintTime,
                            ServiceID = thisticket.ServiceID,
                            TicketID = thisticket.TicketID,
                            TicketNumber = thisticket.TicketNumber,
                            TicketPrefix = thisticket.TicketPrefix,
                          
                           
                        });
                    }
                    
                }
              
                ViewBag.listticket = templist;

            }

            return View();
        }


        /// <summary>
        /// Lists terminals that have a connection row, with the user of each connection.
        /// </summary>
        public ActionResult OnlineTerminalView()
        {
            List<qmTerminal> terminals = new List<qmTerminal>();
            List<qmUser> users = new List<qmUser>();
            using (EvneNoEntities context = new EvneNoEntities())
            {
                var connections = context.qmTerminalConnection.ToList();

                foreach (var item in connections)
                {
                    var terminal = context.qmTerminal.Find(item.TerminalID);
                 
                    var user = context.qmUser.Find(item.UserID);

                    users.Add(user);

                    terminals.Add(terminal);
                }
            }
            // Terminals are ordered by TerminalNumber, while users keep the order of the
            // connection rows.
            ViewBag.terminals = terminals.OrderBy(x => x.TerminalNumber).ToList();
            ViewBag.users = users;

            return View();
        }
        /// <summary>
        /// Loads the same connection-based terminal and user lists as OnlineTerminalView, for
        /// choosing a transfer target.
        /// </summary>
        public ActionResult TransferList()
        {
            List<qmTerminal> terminals = new List<qmTerminal>();
            List<qmUser> users = new List<qmUser>();
            using (EvneNoEntities context = new EvneNoEntities())
            {
                var connections = context.qmTerminalConnection.ToList();

                foreach (var item in connections)
                {
                    var terminal = context.qmTerminal.Find(item.TerminalID);

                    var user = context.qmUser.Find(item.UserID);

                    users.Add(user);

                    terminals.Add(terminal);
                }
            }
            ViewBag.terminals = terminals.OrderBy(x => x.TerminalNumber).ToList();
            ViewBag.users = users;

            return View();
        }

        /// <summary>
        /// Records a transfer of a ticket from MyTerminalID to TerminalID; the ticket row itself is
        /// not changed. The new row stays visible to TT macro lines while TransferCalled is null.
        /// </summary>
        [IsLogged]
        public ActionResult TransferToTerminal(int TerminalID, int TicketID, int MyTerminalID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                var terminal = context.qmTerminal.Find(TerminalID);

                var ticket = context.qmTicket.Find(TicketID);

                var chticket = context.qmTicket.Find(ticket.TicketID);

                TimeSpan TicketTime;
                // The ticket must already have been called, because CallingTime.Value throws when
                // it is null.
                TimeSpan.TryParse(chticket.CallingTime.Value.ToShortTimeString(), out TicketTime);

                TimeSpan myTime;
                TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out myTime);

                    var transfer = new qmTransfer();

                    transfer.TicketID = ticket.TicketID;
                    transfer.TerminalID = MyTerminalID;
                    transfer.TransferTerminalID = TerminalID;
                    // Both times are stored as time of day only, without a date.
                    transfer.FirstCallTime = ticket.CallingTime.Value.TimeOfDay;
                    transfer.TransferTime = DateTime.Now.TimeOfDay;


                    context.qmTransfer.Add(transfer);
                    context.Entry(transfer).State = EntityState.Added;
                    context.SaveChanges();

            }

      

            return View();
        }

        /// <summary>
        /// Supplies all segments and services so the operator can pick a segment as a transfer
        /// target.
        /// </summary>
        public ActionResult TransferServiceList()
        {
            List<qmSegment> segments = new List<qmSegment>();
            List<qmService> services = new List<qmService>();

            using (EvneNoEntities context = new EvneNoEntities())
            {
                segments = context.qmSegment.ToList();

                services = context.qmService.ToList();
            }

            ViewBag.segments = segments;

            ViewBag.services = services;

            return View();
        }

        /// <summary>
        /// Records a transfer of a ticket to a segment. ST macro lines later find it by
        /// TransferSegmentID while TransferCalled is null.
        /// </summary>
        [IsLogged]
        public ActionResult TransferToService(int SegmentID, int TicketID, int TerminalID)
        {
            using (EvneNoEntities context = new EvneNoEntities())
            {
                var segment = context.qmSegment.Find(SegmentID);

                var ticket = context.qmTicket.Find(TicketID);

                var chticket = context.qmTicket.Find(ticket.TicketID);
                
                TimeSpan TicketTime;
                TimeSpan.TryParse(ticket.CallingTime.Value.ToShortTimeString(), out TicketTime);

                TimeSpan myTime;
                TimeSpan.TryParse(DateTime.Now.ToShortTimeString(), out myTime);

                    var transferservice = new qmTransferService();

                    // As with terminal transfers, the ticket must have a CallingTime, and the
                    // stored times carry no date.
                    transferservice.FirstCallTime = ticket.CallingTime.Value.TimeOfDay;
                    transferservice.TransferSegmentID = SegmentID;

                    transferservice.TerminalID = TerminalID;

                    transferservice.TicketID = ticket.TicketID;

                    transferservice.TransferTime = DateTime.Now.TimeOfDay;


                    context.qmTransferService.Add(transferservice);
                    context.Entry(transferservice).State = EntityState.Added;
                    context.SaveChanges();

            }

            return View();
        }

        /// <summary>
        /// Attaches a note to the ticket most recently called at this terminal. If the terminal has
        /// never called a ticket, the query gives null and setting TicketNote throws.
        /// </summary>
        [IsLogged]
        public ActionResult SendTicketNote(int TerminalID, string TicketNote)
        {
            qmTicket ticket;
            using (EvneNoEntities context = new EvneNoEntities())
            {
                  ticket = context.qmTicket.Where(x => x.CalledTerminalID == TerminalID).OrderByDescending(y => y.CallingTime).Take(1).FirstOrDefault();

                ticket.TicketNote = TicketNote;

                context.Entry(ticket).State = EntityState.Modified;
                context.SaveChanges();

            }

            return View();
        }

    }
}
