/*
 * Exercises the macro pages end to end through Site. A macro row is seeded directly in a fresh
 * EvneNoEntities context, the controller actions are driven by GET and POST, and each result is
 * checked both in the returned page and by reading the database again in a new context. Create and
 * edit must redirect to /Macro and store the code text unchanged. Delete must refuse a macro that
 * a qmTerminal row points at and remove one that nothing uses.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    public class MacroTests : WebTest
    {
        /// <summary>
        /// Saves the macro in its own context and returns the MacroID that SaveChanges filled in,
        /// so a test can still address the row after the context is disposed.
        /// </summary>
        private static int MakeMacro(string name, string xml)
        {
            using (var db = new EvneNoEntities())
            {
                var macro = new qmMacro { MacroName = name, XMLField = xml };
                db.qmMacro.Add(macro);
                db.SaveChanges();
                return macro.MacroID;
            }
        }

        [Fact]
        public void CreateMacroStoresTheNameAndCode()
        {
            Run(() =>
            {
                using (var db = new EvneNoEntities())
                {
                    // The service and appointment are saved before the page is requested because
                    // the create form lists them; the asserts below look for their names after a
                    // leading space.
                    db.qmService.Add(new qmService { ServiceName = "Macro service", BranchID = 1 });
                    db.qmAppointment.Add(new qmAppointment { ApointmentName = "Macro visit", IsActive = true, StartDate = DateTime.Now, EndDate = DateTime.Now, CheckInTime = DateTime.Now });
                    db.SaveChanges();
                }
                var page = Site.Get<MacroController>(c => c.CreateMacro(), "/Macro/CreateMacro");
                Assert.Contains("name=\"txtCode\"", page.Body);
                Assert.Contains(" Macro service", page.Body);
                Assert.Contains(" Macro visit", page.Body);

                // Site.Form takes alternating field names and values. The same collection is
                // handed to the action and sent as the posted request.
                var form = Site.Form("txtMacroName", "Cash first", "txtCode", "<Macro><FIFO /></Macro>");
                page = Site.Post<MacroController>(c => c.CreateMacro(new FormCollection(form)), "/Macro/CreateMacro", form);
                Assert.Equal("/Macro", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    // The code field is stored verbatim, markup included, and the insert is logged
                    // under user 1.
                    Assert.Equal("<Macro><FIFO /></Macro>", db.qmMacro.Single(m => m.MacroName == "Cash first").XMLField);
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "INSERT" && l.TableName == "qmMacro" && l.UserID == 1);
                }
                page = Site.Get<MacroController>(c => c.Index(), "/Macro/Index");
                Assert.Contains("<td>Cash first</td>", page.Body);
            });
        }

        [Fact]
        public void EditMacroShowsAndSavesTheCode()
        {
            Run(() =>
            {
                int id = MakeMacro("Edit macro", "<Macro><ST /></Macro>");
                var page = Site.Get<MacroController>(c => c.EditMacro(id), "/Macro/EditMacro", "MacroID=" + id);
                Assert.Contains("name=\"macroId\" value=\"" + id + "\"", page.Body);
                // The stored code appears HTML-encoded inside the textarea, so each "<" shows as
                // "&lt;".
                Assert.Contains("&lt;Macro&gt;&lt;ST /&gt;&lt;/Macro&gt;</textarea>", page.Body);

                var form = Site.Form("macroId", id.ToString(), "txtMacroName", "Edited macro", "txtCode", "<Macro><TT /></Macro>");
                page = Site.Post<MacroController>(c => c.EditMacro(new FormCollection(form)), "/Macro/EditMacro", form);
                Assert.Equal("/Macro", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var macro = db.qmMacro.Find(id);
                    Assert.Equal("Edited macro", macro.MacroName);
                    Assert.Equal("<Macro><TT /></Macro>", macro.XMLField);
                }
            });
        }

        [Fact]
        public void DeleteMacroRefusesAMacroATerminalUses()
        {
            Run(() =>
            {
                // Both macros hold plain text rather than XML; for delete, only whether a terminal
                // links to the macro decides the answer.
                int used = MakeMacro("Used macro", "FIFO");
                int free = MakeMacro("Free macro", "FIFO");
                using (var db = new EvneNoEntities())
                {
                    db.qmTerminal.Add(new qmTerminal { TerminalName = "Macro desk", MacroID = used });
                    db.SaveChanges();
                }
                // The action answers with a JSON string, hence the quotes in the body: "failed"
                // for the macro that Macro desk uses, "deleted" for the free one.
                Assert.Equal("\"failed\"", Site.Post<MacroController>(c => c.DeleteMacro(used), "/Macro/DeleteMacro", Site.Form("id", used.ToString())).Body);
                Assert.Equal("\"deleted\"", Site.Post<MacroController>(c => c.DeleteMacro(free), "/Macro/DeleteMacro", Site.Form("id", free.ToString())).Body);
                using (var db = new EvneNoEntities())
                {
                    // The refused macro must still exist, and only the free one's removal is
                    // expected as a DELETE in qmLog.
                    Assert.NotNull(db.qmMacro.Find(used));
                    Assert.Null(db.qmMacro.Find(free));
                    Assert.Contains(db.qmLog.ToList(), l => l.Action == "DELETE" && l.TableName == "qmMacro");
                }
            });
        }
    }
}
