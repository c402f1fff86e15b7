/*
 * Drives the hardware controller's pages end to end. Each test seeds rows straight into the
 * database through short-lived EvneNoEntities contexts. It then calls an action through the
 * harness's Site, together with the URL that action would answer, checks the redirect or the
 * rendered HTML, and re-reads the tables in a fresh context. Posted actions receive a model built
 * by MVC's DefaultModelBinder through Forms.Bind, and most also receive a FormCollection wrapping
 * the same NameValueCollection. The private helpers Add, Branch, Design and Terminal return
 * generated keys, which later steps put into forms and URLs. Logged ends most tests by checking
 * that an insert, an update and a delete each left a qmLog row.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// Binds a form outside any request, so a post test can hand an action the same model argument
    /// a real request would carry.
    /// </summary>
    internal static class Forms
    {
        /// <summary>The action's model argument, bound from the posted form by MVC's own binder.</summary>
        public static T Bind<T>(NameValueCollection form)
        {
            // Metadata for T makes the binder build a T from the form's keys, and dotted keys such
            // as MainDisplay.Protocol reach the nested properties of a view model. The invariant
            // culture makes numbers like 8020 parse the same whatever the thread's culture is.
            var context = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(T)),
                ValueProvider = new NameValueCollectionValueProvider(form, CultureInfo.InvariantCulture)
            };
            // An empty ControllerContext is enough because the value provider, not a request,
            // supplies every value the binder reads.
            return (T)new DefaultModelBinder().BindModel(new ControllerContext(), context);
        }
    }

    /// <summary>
    /// Most tests walk one device type through create, list, edit and delete in that order, since
    /// each later step uses the key the earlier step produced. The others cover the index, refused
    /// create pages, an invalid value and the assignment pages.
    /// </summary>
    public class HardwareTests : WebTest
    {
        /// <summary>
        /// Saves one row in its own context and returns its key. The selector runs only after
        /// SaveChanges, so it reads the key the database generated rather than the unsaved value.
        /// </summary>
        private static int Add<T>(T row, Func<T, int> id) where T : class
        {
            using (var db = new EvneNoEntities())
            {
                db.Set<T>().Add(row);
                db.SaveChanges();
                return id(row);
            }
        }

        /// <summary>
        /// Seeds a branch with only the fields these tests need. Each test uses its own names, so a
        /// later &lt;td&gt; match points at this row.
        /// </summary>
        private static int Branch(string name) { return Add(new qmBranch { BranchName = name, CreationDate = DateTime.Now }, x => x.BranchID); }

        /// <summary>
        /// The type argument is stored unchanged as DesignType. Tests pass the same value for both
        /// designs a device switches between.
        /// </summary>
        private static int Design(string name, int type)
        {
            return Add(new qmScreenDesign { DesignName = name, DesignType = type, CreationDate = DateTime.Now, LastEditDate = DateTime.Now }, x => x.ScreenDesignID);
        }

        /// <summary>
        /// Terminals belong to the given branch, whose name the assignment page prints beside each
        /// terminal.
        /// </summary>
        private static int Terminal(string name, int branch) { return Add(new qmTerminal { TerminalName = name, BranchID = branch }, x => x.TerminalID); }

        /// <summary>
        /// True if any qmLog row matches the action and table for user 1. The row is not tied to a
        /// particular record, so this shows only that such a write was logged.
        /// </summary>
        private static bool Logged(string action, string table)
        {
            using (var db = new EvneNoEntities())
                return db.qmLog.Any(l => l.Action == action && l.TableName == table && l.UserID == 1);
        }

        [Fact]
        public void IndexLinksEveryDeviceList()
        {
            Run(() =>
            {
                // The index must link each of the six list pages by its exact relative href.
                var body = Site.Get<HardwareController>(c => c.Index(), "/Hardware/Index").Body;
                foreach (var list in new[] { "DigitalSignage", "MainDisplay", "CounterDisplay", "Kiosk", "Interface", "Votebook" })
                    Assert.Contains("href=\"/Hardware/" + list + "\"", body);
            });
        }

        [Fact]
        public void CreatePagesAreRefusedWithoutALicenceAndTheListsSayWhy()
        {
            Run(() =>
            {
                // Here each create page refuses at once and redirects to its list with r=99
                // instead of rendering a form.
                Assert.Equal("/Hardware/DigitalSignage?r=99", Site.Get<HardwareController>(c => c.CreateDigitalSignage(), "/Hardware/CreateDigitalSignage").Redirect);
                Assert.Equal("/Hardware/MainDisplay?r=99", Site.Get<HardwareController>(c => c.CreateMainDisplay(), "/Hardware/CreateMainDisplay").Redirect);
                Assert.Equal("/Hardware/CounterDisplay?r=99", Site.Get<HardwareController>(c => c.CreateCounterDisplay(), "/Hardware/CreateCounterDisplay").Redirect);
                Assert.Equal("/Hardware/Kiosk?r=99", Site.Get<HardwareController>(c => c.CreateKiosk(), "/Hardware/CreateKiosk").Redirect);
                Assert.Equal("/Hardware/Interface?r=99", Site.Get<HardwareController>(c => c.CreateInterface(), "/Hardware/CreateInterface").Redirect);
                Assert.Equal("/Hardware/Votebook?r=99", Site.Get<HardwareController>(c => c.CreateVotebook(), "/Hardware/CreateVotebook").Redirect);

                // Passing 99 straight to a list action makes it print the refusal text for that
                // device type. The query string is given to Site separately from the path.
                Assert.Contains("no more digital signage devices can be added", Site.Get<HardwareController>(c => c.DigitalSignage(99), "/Hardware/DigitalSignage", "r=99").Body);
                Assert.Contains("no more main displays can be added", Site.Get<HardwareController>(c => c.MainDisplay(99), "/Hardware/MainDisplay", "r=99").Body);
                Assert.Contains("no more counter displays can be added", Site.Get<HardwareController>(c => c.CounterDisplay(99), "/Hardware/CounterDisplay", "r=99").Body);
                Assert.Contains("no more kiosks can be added", Site.Get<HardwareController>(c => c.Kiosk(99), "/Hardware/Kiosk", "r=99").Body);
                Assert.Contains("no more interfaces can be added", Site.Get<HardwareController>(c => c.Interface(99), "/Hardware/Interface", "r=99").Body);
                Assert.Contains("no more votebooks can be added", Site.Get<HardwareController>(c => c.Votebook(99), "/Hardware/Votebook", "r=99").Body);
                // Without r, the kiosk list must not carry the limit banner, so the message
                // appears only when it is asked for.
                Assert.DoesNotContain("License limit reached", Site.Get<HardwareController>(c => c.Kiosk(null), "/Hardware/Kiosk").Body);
            });
        }

        [Fact]
        public void DigitalSignageIsCreatedListedEditedAndDeletedWithItsLinks()
        {
            Run(() =>
            {
                // Two designs are made so that the edit can switch the signage from one to the
                // other.
                int branch = Branch("Signage branch"), design = Design("Lobby loop", 2), other = Design("Night loop", 2);
                var form = Site.Form("DigitalSignageName", "Lobby screen", "DigitalSignageLocation", "Lobby", "IPAddress", "10.0.0.20",
                    "PortNumber", "8020", "QoSLock", "true", "BranchID", branch.ToString(), "ScreenDesignID", design.ToString());
                // The action takes both the bound entity and the raw form, so both are built from
                // the same collection.
                var page = Site.Post<HardwareController>(c => c.CreateDigitalSignage(Forms.Bind<qmDigitalSignage>(form), new FormCollection(form)), "/Hardware/CreateDigitalSignage", form);
                Assert.Equal("/Hardware/DigitalSignage", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var ds = db.qmDigitalSignage.Single(x => x.DigitalSignageName == "Lobby screen");
                    // Comparing object arrays checks four fields in one assertion. A nullable
                    // property that holds a value boxes to its plain type, so 8020 and true
                    // compare equal to the stored values.
                    Assert.Equal(new object[] { branch, design, 8020, true }, new object[] { ds.BranchID, ds.ScreenDesignID, ds.PortNumber, ds.QoSLock });
                    id = ds.DigitalSignageID;
                }
                var body = Site.Get<HardwareController>(c => c.DigitalSignage(null), "/Hardware/DigitalSignage").Body;
                Assert.Contains("<td>Lobby screen</td>", body);
                Assert.Contains("<td>Lobby loop</td>", body);
                // The list links each signage to its terminal assignment page by the signage key.
                Assert.Contains("/Hardware/SetResponsibility?DSID=" + id, body);

                body = Site.Get<HardwareController>(c => c.EditDigitalSignage(id), "/Hardware/EditDigitalSignage", "DigitalSignageID=" + id).Body;
                // The edit page carries the key in an input named Edited, which the post below
                // sends back.
                Assert.Contains("name=\"Edited\" value=\"" + id + "\"", body);
                // The stored design is preselected in the dropdown.
                Assert.Contains("<option value=\"" + design + "\" selected>Lobby loop</option>", body);

                // This form leaves out QoSLock. The check below expects QoSLock to come back null,
                // so an absent field clears the stored true rather than keeping it.
                form = Site.Form("Edited", id.ToString(), "DigitalSignageName", "Hall screen", "IPAddress", "10.0.0.21", "BranchID", branch.ToString(), "ScreenDesignID", other.ToString());
                page = Site.Post<HardwareController>(c => c.EditDigitalSignage(id, Forms.Bind<qmDigitalSignage>(form), new FormCollection(form)), "/Hardware/EditDigitalSignage", form);
                Assert.Equal("/Hardware/DigitalSignage", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var ds = db.qmDigitalSignage.Find(id);
                    Assert.Equal(new object[] { "Hall screen", "10.0.0.21", other, null }, new object[] { ds.DigitalSignageName, ds.IPAddress, ds.ScreenDesignID, ds.QoSLock });
                    // Link rows are added straight to qmDSTerminal and qmDSSchedule so the delete
                    // has dependants to remove. They point at terminal 1 and schedule 1 without
                    // creating them.
                    db.qmDSTerminal.Add(new qmDSTerminal { DigitalSignageID = id, TerminalID = 1 });
                    db.qmDSSchedule.Add(new qmDSSchedule { DigitalSignageID = id, ScheduleDSID = 1 });
                    db.SaveChanges();
                }

                // Delete is a GET with the key in the query string, and it returns to the list.
                page = Site.Get<HardwareController>(c => c.DeleteDigitalSignage(id), "/Hardware/DeleteDigitalSignage", "DigitalSignageID=" + id);
                Assert.Equal("/Hardware/DigitalSignage", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmDigitalSignage.Find(id));
                    // Deleting the signage must also clear both kinds of link rows.
                    Assert.False(db.qmDSTerminal.Any(x => x.DigitalSignageID == id) || db.qmDSSchedule.Any(x => x.DigitalSignageID == id));
                }
                Assert.True(Logged("INSERT", "qmDigitalSignage") && Logged("UPDATE", "qmDigitalSignage") && Logged("DELETE", "qmDigitalSignage"));
            });
        }

        [Fact]
        public void SetResponsibilityReplacesTheTerminalsASignageShows()
        {
            Run(() =>
            {
                int branch = Branch("Responsibility branch");
                // Only the first terminal starts linked. The page therefore shows one ticked box,
                // and the post can both add links and drop one.
                int first = Terminal("Desk R1", branch), second = Terminal("Desk R2", branch), third = Terminal("Desk R3", branch);
                int ds = Add(new qmDigitalSignage { DigitalSignageName = "Responsibility screen", BranchID = branch }, x => x.DigitalSignageID);
                Add(new qmDSTerminal { DigitalSignageID = ds, TerminalID = first }, x => x.DSTerminalID);

                var body = Site.Get<HardwareController>(c => c.SetResponsibility(ds), "/Hardware/SetResponsibility", "DSID=" + ds).Body;
                Assert.Contains("Terminals shown on Responsibility screen", body);
                // The checked flag is rendered right after the value, so these assertions match
                // that exact attribute order.
                Assert.Contains("name=\"TerminalList\" value=\"" + first + "\" checked", body);
                Assert.DoesNotContain("name=\"TerminalList\" value=\"" + second + "\" checked", body);

                // TerminalList is repeated once per ticked box, the way a checkbox group posts.
                // The first terminal is left out on purpose.
                var form = Site.Form("DSID", ds.ToString(), "TerminalList", second.ToString(), "TerminalList", third.ToString());
                var page = Site.Post<HardwareController>(c => c.SetResponsibility(ds, new FormCollection(form)), "/Hardware/SetResponsibility", form);
                Assert.Equal("/Hardware/DigitalSignage", page.Redirect);
                // Only the posted set remains: the first terminal's link is gone and there are no
                // duplicates, so the action replaces the links rather than merging them. Sorting
                // the keys keeps the check independent of row order.
                using (var db = new EvneNoEntities())
                    Assert.Equal(new[] { second, third }, db.qmDSTerminal.Where(x => x.DigitalSignageID == ds).Select(x => x.TerminalID).OrderBy(x => x).ToList());
            });
        }

        [Fact]
        public void MainDisplayIsSavedEditedAndDeletedWithItsAssignments()
        {
            Run(() =>
            {
                // Keys carry the MainDisplay. prefix because the action binds a
                // MainDisplayViewModel whose MainDisplay property holds the fields. MainDisplayID
                // 0 makes the save insert a new row.
                var form = Site.Form("MainDisplay.MainDisplayID", "0", "MainDisplay.Protocol", "MD-NEW", "MainDisplay.RowID", "3", "MainDisplay.RowPiece", "2",
                    "MainDisplay.DimmingTime", "0", "MainDisplay.Contrast", "200", "MainDisplay.FlashCount", "3", "MainDisplay.ArabicTime", "0", "MainDisplay.ScrollMessageTime", "0");
                var page = Site.Post<HardwareController>(c => c.SaveMainDisplay(Forms.Bind<MainDisplayViewModel>(form)), "/Hardware/SaveMainDisplay", form);
                Assert.Equal("/Hardware/MainDisplay", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                    id = db.qmMainDisplay.Single(x => x.Protocol == "MD-NEW").MainDisplayID;
                Assert.Contains("<td>MD-NEW</td>", Site.Get<HardwareController>(c => c.MainDisplay(null), "/Hardware/MainDisplay").Body);

                // The edit page renders the same prefixed fields filled with the stored key and
                // values, so the form round-trips.
                var body = Site.Get<HardwareController>(c => c.EditMainDisplay(id), "/Hardware/EditMainDisplay", "MainDisplayID=" + id).Body;
                Assert.Contains("name=\"MainDisplay.MainDisplayID\" value=\"" + id + "\"", body);
                Assert.Contains("name=\"MainDisplay.Contrast\" type=\"text\" value=\"200\"", body);

                // The same collection is reused with Set, so every other field keeps its first
                // value and only the key, protocol and contrast change. A nonzero key turns the
                // same action into an update, and 180 stays inside the 175 to 255 range the
                // invalid-value test trips.
                form.Set("MainDisplay.MainDisplayID", id.ToString());
                form.Set("MainDisplay.Protocol", "MD-EDITED");
                form.Set("MainDisplay.Contrast", "180");
                page = Site.Post<HardwareController>(c => c.SaveMainDisplay(Forms.Bind<MainDisplayViewModel>(form)), "/Hardware/SaveMainDisplay", form);
                Assert.Equal("/Hardware/MainDisplay", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var display = db.qmMainDisplay.Find(id);
                    Assert.Equal(new object[] { "MD-EDITED", 180 }, new object[] { display.Protocol, display.Contrast });
                    // One responsibility row and one flash row are attached so the delete has
                    // dependants. They point at terminal, interface and ticket 1 without creating
                    // them.
                    db.qmMDResponsibility.Add(new qmMDResponsibility { MainDisplayID = id, TerminalID = 1, InterfaceID = 1, ArrowDirection = "L" });
                    db.qmMainDisplayFlash.Add(new qmMainDisplayFlash { MainDisplayID = id, TerminalID = 1, TicketID = 1 });
                    db.SaveChanges();
                }

                page = Site.Get<HardwareController>(c => c.DeleteMainDisplay(id), "/Hardware/DeleteMainDisplay", "MainDisplayID=" + id);
                Assert.Equal("/Hardware/MainDisplay", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmMainDisplay.Find(id));
                    // Both kinds of dependant rows must go with the display.
                    Assert.False(db.qmMDResponsibility.Any(x => x.MainDisplayID == id) || db.qmMainDisplayFlash.Any(x => x.MainDisplayID == id));
                }
                Assert.True(Logged("INSERT", "qmMainDisplay") && Logged("UPDATE", "qmMainDisplay") && Logged("DELETE", "qmMainDisplay"));
            });
        }

        [Fact]
        public void SaveMainDisplayShowsTheFormAgainOnAnInvalidValue()
        {
            Run(() =>
            {
                // Contrast 100 falls below the 175 to 255 range named in the error the page must
                // show.
                var form = Site.Form("MainDisplay.MainDisplayID", "0", "MainDisplay.Protocol", "MD-BAD", "MainDisplay.RowID", "3", "MainDisplay.RowPiece", "2", "MainDisplay.Contrast", "100");
                var page = Site.Post<HardwareController>(c => c.SaveMainDisplay(Forms.Bind<MainDisplayViewModel>(form)), "/Hardware/SaveMainDisplay", form);
                // No redirect means the action rendered the form again. The heading for a new
                // display shows that the zero key came back, and the query below confirms no row
                // was written.
                Assert.Null(page.Redirect);
                Assert.Contains("New main display", page.Body);
                Assert.Contains("Value must be between 175 and 255", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.False(db.qmMainDisplay.Any(x => x.Protocol == "MD-BAD"));
            });
        }

        [Fact]
        public void AssignMainDisplayStoresTerminalArrowFakeIdAndInterface()
        {
            Run(() =>
            {
                int branch = Branch("Assign branch");
                int first = Terminal("Desk A1", branch), second = Terminal("Desk A2", branch);
                // This main display has a RowPiece of 2. Two interfaces let the page show one
                // overloaded line next to one ordinary line.
                int display = Add(new qmMainDisplay { Protocol = "MD-ASSIGN", RowID = 1, RowPiece = 2, Contrast = 200 }, x => x.MainDisplayID);
                int line = Add(new qmInterface { InterfaceName = "Assign line", BranchID = branch }, x => x.InterfaceID);
                int busy = Add(new qmInterface { InterfaceName = "Busy line", BranchID = branch }, x => x.InterfaceID);
                using (var db = new EvneNoEntities())
                {
                    // 50 counter displays and a 2-row main display put the busy line over its 50 units.
                    for (int i = 0; i < 50; i++)
                        db.qmCounterDisplay.Add(new qmCounterDisplay { InterfaceID = busy, DisplayID = i + 1, Protocol = "P" });
                    // The existing assignment gives the first terminal arrow L and fake id 1 on
                    // the busy line, and the page must pre-fill it.
                    db.qmMDResponsibility.Add(new qmMDResponsibility { MainDisplayID = display, TerminalID = first, InterfaceID = busy, ArrowDirection = "L", FakeID = 1 });
                    db.SaveChanges();
                }

                var body = Site.Get<HardwareController>(c => c.AssignMainDisplay(display), "/Hardware/AssignMainDisplay", "MainDisplayID=" + display).Body;
                // Each choice is encoded in one value as terminal_arrow_fakeId_interface. For
                // example, terminal 5 with arrow L and fake id 1 on interface 9 reads 5_L_1_9.
                Assert.Contains("value=\"" + first + "_L_1_" + busy + "\"", body);
                // An interface past its unit budget carries an [OVERLOADED] tag in the list, while
                // the free line shows its bare name.
                Assert.Contains("<td>Busy line [OVERLOADED]</td>", body);
                Assert.Contains("<td>Assign line</td>", body);
                // Each terminal row shows its branch name in the next cell.
                Assert.Contains("<td>Desk A2</td><td>Assign branch</td>", body);

                // Both choices travel in one comma-joined TerminalList value. A
                // NameValueCollection returns repeated keys joined the same way, so this reads
                // like two ticked entries. The first terminal moves from the busy line to the new
                // line with arrow R and fake id 7.
                var form = Site.Form("MainDisplayID", display.ToString(), "TerminalList", first + "_R_7_" + line + "," + second + "_L_8_" + line);
                var page = Site.Post<HardwareController>(c => c.AssignMainDisplay(display, new FormCollection(form)), "/Hardware/AssignMainDisplay", form);
                Assert.Equal("/Hardware/MainDisplay", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    // ToList runs the query first, so the key strings are built in memory, in
                    // terminal-key order.
                    var rows = db.qmMDResponsibility.Where(x => x.MainDisplayID == display).OrderBy(x => x.TerminalID).ToList()
                        .Select(x => x.TerminalID + "_" + x.ArrowDirection + "_" + x.FakeID + "_" + x.InterfaceID);
                    // Exactly the two posted assignments remain, so the old busy-line row was
                    // replaced rather than kept.
                    Assert.Equal(new[] { first + "_R_7_" + line, second + "_L_8_" + line }, rows);
                }
            });
        }

        [Fact]
        public void CounterDisplayIsSavedEditedAndDeleted()
        {
            Run(() =>
            {
                // The interface gets its own branch inline, and both names show up later in the
                // edit dropdown.
                int line = Add(new qmInterface { InterfaceName = "Counter line", BranchID = Branch("Counter branch") }, x => x.InterfaceID);
                // CounterDisplayID 0 makes the save insert a new row.
                var form = Site.Form("CounterDisplay.CounterDisplayID", "0", "CounterDisplay.InterfaceID", line.ToString(), "CounterDisplay.Protocol", "CD-NEW",
                    "CounterDisplay.DisplayID", "12", "CounterDisplay.Contrast", "200", "CounterDisplay.FakeID", "0");
                var page = Site.Post<HardwareController>(c => c.SaveCounterDisplay(Forms.Bind<CounterDisplayViewModel>(form)), "/Hardware/SaveCounterDisplay", form);
                Assert.Equal("/Hardware/CounterDisplay", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                    id = db.qmCounterDisplay.Single(x => x.Protocol == "CD-NEW").CounterDisplayID;
                // The list shows each counter display's interface by name rather than by key.
                Assert.Contains("<td>Counter line</td>", Site.Get<HardwareController>(c => c.CounterDisplay(null), "/Hardware/CounterDisplay").Body);

                var body = Site.Get<HardwareController>(c => c.EditCounterDisplay(id), "/Hardware/EditCounterDisplay", "CounterDisplayID=" + id).Body;
                // The dropdown labels each interface with its branch in parentheses and preselects
                // the stored one.
                Assert.Contains("<option value=\"" + line + "\" selected>Counter line (Counter branch)</option>", body);
                Assert.Contains("name=\"CounterDisplay.DisplayID\" type=\"text\" value=\"12\"", body);

                // Reusing the form with the real key and a new protocol turns the next post into
                // an update of the same row.
                form.Set("CounterDisplay.CounterDisplayID", id.ToString());
                form.Set("CounterDisplay.Protocol", "CD-EDITED");
                page = Site.Post<HardwareController>(c => c.SaveCounterDisplay(Forms.Bind<CounterDisplayViewModel>(form)), "/Hardware/SaveCounterDisplay", form);
                Assert.Equal("/Hardware/CounterDisplay", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.Equal("CD-EDITED", db.qmCounterDisplay.Find(id).Protocol);

                page = Site.Get<HardwareController>(c => c.DeleteCounterDisplay(id), "/Hardware/DeleteCounterDisplay", "CounterDisplayID=" + id);
                Assert.Equal("/Hardware/CounterDisplay", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.Null(db.qmCounterDisplay.Find(id));
                Assert.True(Logged("INSERT", "qmCounterDisplay") && Logged("UPDATE", "qmCounterDisplay") && Logged("DELETE", "qmCounterDisplay"));
            });
        }

        [Fact]
        public void KioskIsCreatedListedEditedAndDeleted()
        {
            Run(() =>
            {
                // Two designs are made so that the edit can switch the kiosk from one to the
                // other.
                int branch = Branch("Kiosk branch"), design = Design("Kiosk welcome", 1), other = Design("Kiosk evening", 1);
                var form = Site.Form("KioskName", "Door kiosk", "KioskLocation", "Door", "IPAddress", "10.0.0.30", "PortNumber", "8030",
                    "ScreenDesignID", design.ToString(), "BranchID", branch.ToString());
                // Create takes the bound kiosk together with the raw form.
                var page = Site.Post<HardwareController>(c => c.CreateKiosk(Forms.Bind<qmKiosk>(form), new FormCollection(form)), "/Hardware/CreateKiosk", form);
                Assert.Equal("/Hardware/Kiosk", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var kiosk = db.qmKiosk.Single(x => x.KioskName == "Door kiosk");
                    Assert.Equal(new object[] { design, branch, 8030 }, new object[] { kiosk.ScreenDesignID, kiosk.BranchID, kiosk.PortNumber });
                    id = kiosk.KioskID;
                }
                var body = Site.Get<HardwareController>(c => c.Kiosk(null), "/Hardware/Kiosk").Body;
                Assert.Contains("<td>Door kiosk</td>", body);
                Assert.Contains("<td>Kiosk welcome</td>", body);
                Assert.Contains("<td>Kiosk branch</td>", body);

                body = Site.Get<HardwareController>(c => c.EditKiosk(id), "/Hardware/EditKiosk", "KioskID=" + id).Body;
                // The edit page prints the current design and branch as plain text.
                Assert.Contains("Design: Kiosk welcome, branch: Kiosk branch", body);
                Assert.Contains("name=\"KioskID\" value=\"" + id + "\"", body);

                // This form sets QoSLock, which create left unset, and switches the design.
                // Location, IP address and port are not sent.
                form = Site.Form("KioskID", id.ToString(), "KioskName", "Gate kiosk", "QoSLock", "true", "ScreenDesignID", other.ToString(), "BranchID", branch.ToString());
                // EditKiosk takes the model and form first and the key last, the reverse of
                // EditDigitalSignage's order.
                page = Site.Post<HardwareController>(c => c.EditKiosk(Forms.Bind<qmKiosk>(form), new FormCollection(form), id), "/Hardware/EditKiosk", form);
                Assert.Equal("/Hardware/Kiosk", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var kiosk = db.qmKiosk.Find(id);
                    Assert.Equal(new object[] { "Gate kiosk", other, true }, new object[] { kiosk.KioskName, kiosk.ScreenDesignID, kiosk.QoSLock });
                }

                page = Site.Get<HardwareController>(c => c.DeleteKiosk(id), "/Hardware/DeleteKiosk", "KioskID=" + id);
                Assert.Equal("/Hardware/Kiosk", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.Null(db.qmKiosk.Find(id));
                Assert.True(Logged("INSERT", "qmKiosk") && Logged("UPDATE", "qmKiosk") && Logged("DELETE", "qmKiosk"));
            });
        }

        [Fact]
        public void InterfaceIsCreatedEditedAndDeletedWithItsDisplays()
        {
            Run(() =>
            {
                // A second branch lets the edit move the interface.
                int branch = Branch("Interface branch"), other = Branch("Interface annex");
                // LineNumber and Protocol are stored as posted, so the check below reads back the
                // int 1 and the string RS485.
                var form = Site.Form("InterfaceName", "Line one", "IPAddress", "10.0.0.40", "LineNumber", "1", "Protocol", "RS485", "BranchID", branch.ToString());
                var page = Site.Post<HardwareController>(c => c.CreateInterface(Forms.Bind<qmInterface>(form), new FormCollection(form)), "/Hardware/CreateInterface", form);
                Assert.Equal("/Hardware/Interface", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var line = db.qmInterface.Single(x => x.InterfaceName == "Line one");
                    Assert.Equal(new object[] { branch, 1, "RS485" }, new object[] { line.BranchID, line.LineNumber, line.Protocol });
                    id = line.InterfaceID;
                }
                var body = Site.Get<HardwareController>(c => c.Interface(null), "/Hardware/Interface").Body;
                Assert.Contains("<td>Line one</td>", body);
                Assert.Contains("<td>Interface branch</td>", body);

                body = Site.Get<HardwareController>(c => c.EditInterface(id), "/Hardware/EditInterface", "InterfaceID=" + id).Body;
                Assert.Contains("Branch: Interface branch", body);
                Assert.Contains("name=\"InterfaceID\" value=\"" + id + "\"", body);

                // The edit moves the interface to the annex branch and changes its line number and
                // protocol.
                form = Site.Form("InterfaceID", id.ToString(), "InterfaceName", "Line two", "LineNumber", "2", "Protocol", "TCP", "BranchID", other.ToString());
                page = Site.Post<HardwareController>(c => c.EditInterface(Forms.Bind<qmInterface>(form), new FormCollection(form), id), "/Hardware/EditInterface", form);
                Assert.Equal("/Hardware/Interface", page.Redirect);
                int display, kept;
                using (var db = new EvneNoEntities())
                {
                    var line = db.qmInterface.Find(id);
                    Assert.Equal(new object[] { "Line two", other, 2 }, new object[] { line.InterfaceName, line.BranchID, line.LineNumber });
                    // Two main displays are made. Only md gets responsibilities on this interface,
                    // so the delete can show which displays it removes.
                    var md = new qmMainDisplay { Protocol = "MD-ON-LINE", RowID = 1, RowPiece = 1, Contrast = 200 };
                    var keep = new qmMainDisplay { Protocol = "MD-ELSEWHERE", RowID = 1, RowPiece = 1, Contrast = 200 };
                    db.qmMainDisplay.Add(md);
                    db.qmMainDisplay.Add(keep);
                    // This save must come first, since the rows below need md's generated key.
                    db.SaveChanges();
                    display = md.MainDisplayID;
                    kept = keep.MainDisplayID;
                    // One counter display and two responsibility rows on this interface give the
                    // delete three dependants.
                    db.qmCounterDisplay.Add(new qmCounterDisplay { InterfaceID = id, Protocol = "CD-ON-LINE" });
                    db.qmMDResponsibility.Add(new qmMDResponsibility { InterfaceID = id, MainDisplayID = display, TerminalID = 1, ArrowDirection = "L" });
                    db.qmMDResponsibility.Add(new qmMDResponsibility { InterfaceID = id, MainDisplayID = display, TerminalID = 2, ArrowDirection = "R" });
                    db.SaveChanges();
                }

                page = Site.Get<HardwareController>(c => c.DeleteInterface(id), "/Hardware/DeleteInterface", "InterfaceID=" + id);
                Assert.Equal("/Hardware/Interface", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmInterface.Find(id));
                    Assert.False(db.qmCounterDisplay.Any(x => x.InterfaceID == id) || db.qmMDResponsibility.Any(x => x.InterfaceID == id));
                    // A main display whose responsibilities all point at the deleted interface is
                    // removed too, while one with no link to it stays.
                    Assert.Null(db.qmMainDisplay.Find(display));
                    Assert.NotNull(db.qmMainDisplay.Find(kept));
                }
                Assert.True(Logged("INSERT", "qmInterface") && Logged("UPDATE", "qmInterface") && Logged("DELETE", "qmInterface"));
            });
        }

        [Fact]
        public void VotebookIsCreatedListedEditedAndDeleted()
        {
            Run(() =>
            {
                // A terminal is made so the edit can set a trigger terminal, and the survey is
                // active and in the same branch.
                int branch = Branch("Votebook branch"), design = Design("Vote face", 4), terminal = Terminal("Desk V1", branch);
                int survey = Add(new qmSurvey { SurveyName = "Exit survey", BranchID = branch, CreationDate = DateTime.Now, IsActive = true }, x => x.SurveyID);
                // The posted TerminalID lands in TriggerTerminalID, and 0 means none, so create
                // stores null there.
                var form = Site.Form("VotebookName", "Tablet one", "VotebookIP", "10.0.0.50", "SleepVideoURL", "/Upload/Video/sleep.mp4",
                    "ScreenDesignID", design.ToString(), "SurveyID", survey.ToString(), "TerminalID", "0");
                var page = Site.Post<HardwareController>(c => c.CreateVotebook(Forms.Bind<qmVotebook>(form), new FormCollection(form)), "/Hardware/CreateVotebook", form);
                Assert.Equal("/Hardware/Votebook", page.Redirect);
                int id;
                using (var db = new EvneNoEntities())
                {
                    var vote = db.qmVotebook.Single(x => x.VotebookName == "Tablet one");
                    Assert.Equal(new object[] { design, survey, null, "/Upload/Video/sleep.mp4" }, new object[] { vote.ScreenDesignID, vote.SurveyID, vote.TriggerTerminalID, vote.SleepVideoURL });
                    id = vote.VotebookID;
                }
                var body = Site.Get<HardwareController>(c => c.Votebook(null), "/Hardware/Votebook").Body;
                Assert.Contains("<td>Tablet one</td>", body);
                Assert.Contains("<td>Vote face</td>", body);
                Assert.Contains("<td>Exit survey</td>", body);

                body = Site.Get<HardwareController>(c => c.EditVotebook(id), "/Hardware/EditVotebook", "VotebookID=" + id).Body;
                Assert.Contains("name=\"VotebookID\" value=\"" + id + "\"", body);
                // The edit page preselects the stored survey.
                Assert.Contains("<option value=\"" + survey + "\" selected>Exit survey</option>", body);

                form.Set("VotebookName", "Tablet two");
                // Setting TerminalID to a real terminal on edit fills TriggerTerminalID, the
                // counterpart of 0 storing null.
                form.Set("TerminalID", terminal.ToString());
                page = Site.Post<HardwareController>(c => c.EditVotebook(Forms.Bind<qmVotebook>(form), new FormCollection(form), id), "/Hardware/EditVotebook", form);
                Assert.Equal("/Hardware/Votebook", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var vote = db.qmVotebook.Find(id);
                    Assert.Equal(new object[] { "Tablet two", terminal }, new object[] { vote.VotebookName, vote.TriggerTerminalID });
                }

                page = Site.Get<HardwareController>(c => c.DeleteVotebook(id), "/Hardware/DeleteVotebook", "VotebookID=" + id);
                Assert.Equal("/Hardware/Votebook", page.Redirect);
                using (var db = new EvneNoEntities())
                    Assert.Null(db.qmVotebook.Find(id));
                Assert.True(Logged("INSERT", "qmVotebook") && Logged("UPDATE", "qmVotebook") && Logged("DELETE", "qmVotebook"));
            });
        }
    }
}
