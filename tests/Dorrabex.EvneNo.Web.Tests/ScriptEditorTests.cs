/*
 * Checks the script editor, which opens either a macro's XML or a screen design's source in one
 * textarea, depending on which of its two key arguments is set. It then writes the posted
 * scripttext back to that row. The tests seed the row, post through the Site harness and reread it
 * in a new context.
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
    public class ScriptEditorTests : WebTest
    {
        [Fact]
        public void SavingAMacroScriptWritesItsXml()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    var macro = new qmMacro { MacroName = "Script macro", XMLField = "<Macro><ST /></Macro>" };
                    db.qmMacro.Add(macro);
                    db.SaveChanges();
                    id = macro.MacroID;
                }
                // The first argument is the screen design key and the second the macro key;
                // passing null for one selects the other kind of record.
                var page = Site.Get<ScriptEditorController>(c => c.Index(null, id), "/ScriptEditor/Index", "MacroID=" + id);
                Assert.Contains("Editing: macro Script macro", page.Body);
                // The stored XML shows HTML-encoded inside the textarea, so the assertion matches
                // &lt; and &gt; rather than raw angle brackets.
                Assert.Contains("&lt;Macro&gt;&lt;ST /&gt;&lt;/Macro&gt;</textarea>", page.Body);

                // ScreenDesignID is posted empty, matching the null passed to the action for the
                // design key.
                var form = Site.Form("ScreenDesignID", "", "MacroID", id.ToString(), "scripttext", "<Macro><FIFO /></Macro>");
                page = Site.Post<ScriptEditorController>(c => c.Index(null, id, new System.Web.Mvc.FormCollection(form)), "/ScriptEditor/Index", form);
                Assert.Contains("&lt;Macro&gt;&lt;FIFO /&gt;&lt;/Macro&gt;</textarea>", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal("<Macro><FIFO /></Macro>", db.qmMacro.Find(id).XMLField);
            });
        }

        [Fact]
        public void SavingAScreenDesignWritesItsSource()
        {
            Run(() =>
            {
                int id;
                using (var db = new EvneNoEntities())
                {
                    var design = new qmScreenDesign { DesignName = "Kiosk look", DesignSource = "<div>old</div>", CreationDate = DateTime.Now, LastEditDate = DateTime.Now };
                    db.qmScreenDesign.Add(design);
                    db.SaveChanges();
                    id = design.ScreenDesignID;
                }
                var form = Site.Form("ScreenDesignID", id.ToString(), "MacroID", "", "scripttext", "<div>new</div>");
                // The page after saving a design is rendered directly rather than redirected, and
                // it names the design in its heading.
                var page = Site.Post<ScriptEditorController>(c => c.Index(id, null, new System.Web.Mvc.FormCollection(form)), "/ScriptEditor/Index", form);
                Assert.Contains("Editing: screen design Kiosk look", page.Body);
                using (var db = new EvneNoEntities())
                    Assert.Equal("<div>new</div>", db.qmScreenDesign.Find(id).DesignSource);
            });
        }

        [Fact]
        public void UnauthorizedPageSaysSo()
        {
            Run(() =>
            {
                var page = Site.Get<ScriptEditorController>(c => c.Unauthorized(), "/ScriptEditor/Unauthorized");
                // The Unauthorized action needs no seeded data and only has to render its message.
                Assert.Contains("You are not authorised to open this page.", page.Body);
            });
        }
    }
}
