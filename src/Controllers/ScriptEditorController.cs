/*
 * Serves a script editor page that loads and saves the source text of either a screen design or a
 * macro. The GET action picks the text to show: a screen design ID takes precedence over a macro
 * ID, and with neither the editor starts empty. The POST action uses the same precedence, but
 * first writes the posted "scripttext" field into the chosen entity, saves it, and echoes the
 * posted text back. Both actions give the view every screen design and macro so the page can list
 * them.
 */
using Dorrabex.EvneNo.Web.Models;
using System.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class ScriptEditorController : Controller
    {
        [IsLogged]
        public ActionResult Index(int? ScreenDesignID, int? MacroID)
        {
            //Session info
            int UserID = Convert.ToInt32(Session["MagicUser"].ToString());
            // One context serves the whole request, and it is disposed once the view result is
            // returned. The design and macro lists are materialized with ToList first so the view
            // can still enumerate them after disposal.
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmUser qmUser = context.qmUser.Find(UserID);

                List<qmScreenDesign> designlist = context.qmScreenDesign.ToList();
                List<qmMacro> macroslist = context.qmMacro.ToList();
                // With ScreenDesignID=5 and MacroID=3, the DesignSource of design 5 is shown and
                // the macro ID is ignored.
                if (ScreenDesignID == null)
                {
                    if (MacroID != null)
                    {
                        ViewBag.script = context.qmMacro.Find(MacroID).XMLField;
                    }
                    else
                    {
                        ViewBag.script = "";
                    }
                    
                }
                else
                {
                    ViewBag.script = context.qmScreenDesign.Find(ScreenDesignID).DesignSource;
                  
                }
              

                ViewBag.designs = designlist;
                ViewBag.macros = macroslist;
                return View();

             }  

        }
        [IsLogged]
        [HttpPost, ValidateInput(false)]
        public ActionResult Index(int? ScreenDesignID, int? MacroID,FormCollection form)
        {
            //Session info
            int UserID = Convert.ToInt32(Session["MagicUser"].ToString());
            using (EvneNoEntities context = new EvneNoEntities())
            {
                qmUser qmUser = context.qmUser.Find(UserID);

                List<qmScreenDesign> designlist = context.qmScreenDesign.ToList();
                // These entities stay tracked by the context, and Find returns the tracked
                // instance when it is already loaded. The edited macro or design in these lists
                // therefore already carries the new text when the view renders.
                List<qmMacro> macroslist = context.qmMacro.ToList();

                // NameValueCollection.Get returns null when the field is absent, and that null is
                // then what gets stored.
                string scripttext=form.Get("scripttext");

                if (ScreenDesignID == null)
                {
                    if (MacroID != null)
                    {
                        string script = context.qmMacro.Find(MacroID).XMLField;
                        qmMacro macro = context.qmMacro.Find(MacroID);
                        macro.XMLField=scripttext;
                        ViewBag.script = scripttext;
                        // Marking the whole entry Modified makes SaveChanges update every column
                        // of the row, not only the edited text field.
                        context.Entry(macro).State = System.Data.Entity.EntityState.Modified;
                        context.SaveChanges();
                    }
                    else
                    {
                        ViewBag.script = "";
                    }

                }
                else
                {
                    string script = context.qmScreenDesign.Find(ScreenDesignID).DesignSource;
                    qmScreenDesign design = context.qmScreenDesign.Find(ScreenDesignID);
                    design.DesignSource = scripttext;
                    // The view shows the posted text directly rather than rereading it from the
                    // database.
                    ViewBag.script = scripttext;
                    context.Entry(design).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();

                }


                ViewBag.designs = designlist;
                ViewBag.macros = macroslist;
                return View();

            }
        }
        /// <summary>
        /// Renders its view only; the [IsLogged] filter still applies.
        /// </summary>
        [IsLogged]
        public ActionResult Unauthorized()
        {
            return View();
        }

    }
}
