/*
 * Provides a page that runs raw SQL text against the SQLite database named by the
 * "EvneNoEntityPoint" connection string, and keeps named scripts in the qmSQL table. The GET lists
 * saved scripts and can pick one by SQLID to show. The POST runs the submitted "scripttext" and
 * puts the outcome in ViewBag.Result as markup: an HTML table of rows, a records-affected count,
 * or an error message. It then reloads the script list and echoes the query back. SaveScript and
 * DeleteSQL add or remove qmSQL rows and redirect to the GET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dorrabex.EvneNo.Web.Models;
using System.Dynamic;
using SqlConnection = System.Data.SQLite.SQLiteConnection;
using SqlCommand = System.Data.SQLite.SQLiteCommand;
using SqlDataReader = System.Data.SQLite.SQLiteDataReader;
using System.Configuration;
using System.Text;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public class QMSQLController : BaseController
    {
        public ActionResult Index(int? SQLID)
        {
            using (var db = new EvneNoEntities())
            {
                var sqls = db.qmSQL.ToList();
                ViewBag.SQLs = sqls;
               
                // SQLID is optional; if Find matches no row, SelectedSQL is set to null.
                if (SQLID != null)
                {
                    var dataSql = db.qmSQL.Find(SQLID);
                    ViewBag.SelectedSQL = dataSql;
                }
                
            }
            return View();
        }

        /// <summary>
        /// Turning off request validation lets the posted SQL contain characters such as angle
        /// brackets, which would otherwise make ASP.NET reject the request.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult Index(FormCollection form)
        {
            string query = form.Get("scripttext");

            // Empty or whitespace-only text skips execution, so the page just shows the script
            // list again.
            if (!string.IsNullOrWhiteSpace(query))
            {
                try
                {
                    StringBuilder resultHTML = new StringBuilder();
                    // A direct SQLite connection is used instead of the entity context, so
                    // statements that return no rows can run as well as queries.
                    using (SqlConnection sqlcon = new SqlConnection(ConfigurationManager.ConnectionStrings["EvneNoEntityPoint"].ConnectionString))
                    {
                        sqlcon.Open();
                        SqlCommand sqlcom = sqlcon.CreateCommand();
                        sqlcom.CommandText = query;
                        SqlDataReader reader = sqlcom.ExecuteReader();

                        // HasRows separates statements that return rows, which get a table, from
                        // ones that only change data, which get a count.
                        if (reader.HasRows)
                        {
                            resultHTML.AppendLine("<table class=\"table table-bordered\" width='100%' style='width:100%; font-family:\"Segoe UI\"; font-size:9px;' border='1'>");

                            //Header Row
                            resultHTML.AppendLine("<thead><tr>");
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                resultHTML.AppendLine("<th>");
                                    // Names and values are HTML-encoded because ViewBag.Result is
                                    // rendered as markup; a value "<b>" appears as "&lt;b&gt;".
                                    resultHTML.AppendLine(HttpUtility.HtmlEncode(reader.GetName(i)));
                                resultHTML.AppendLine("</th>");
                            }
                            resultHTML.AppendLine("</tr></thead>");

                            //Data
                            resultHTML.AppendLine("<tbody>");
                            while( reader.Read())
                            {
                                resultHTML.AppendLine("<tr>");
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    resultHTML.AppendLine("<td>");
                                    // A database NULL comes back as DBNull, whose ToString is
                                    // empty, so it shows as an empty cell.
                                    resultHTML.AppendLine(HttpUtility.HtmlEncode(reader[i].ToString()));
                                    resultHTML.AppendLine("</td>");
                                }
                                resultHTML.AppendLine("</tr>");
                            }
                            resultHTML.AppendLine("</tbody>");

                            resultHTML.AppendLine("</table>");
                            ViewBag.Result = resultHTML.ToString();

                        }
                        else{
                            // For example, an UPDATE that changes 3 rows produces "3 records
                            // affected".
                            ViewBag.Result = String.Format("{0} records affected", reader.RecordsAffected);
                        }
                        reader.Close();
                    }

                }
                catch (Exception ex)
                {
                    // Any failure, such as bad syntax, a missing table or a connection error, is
                    // shown as the encoded exception message instead of an error page.
                    ViewBag.Result = HttpUtility.HtmlEncode(ex.Message);
                }
            }

            // ViewBag does not carry over between requests, so the script list is loaded again on
            // every POST.
            using (var db = new EvneNoEntities())
            {
                var sqls = db.qmSQL.ToList();
                ViewBag.SQLs = sqls;
            }

            // Echoing the query back keeps the submitted text in the editor after it runs.
            ViewBag.query = query;
            return View();
        }

        [HttpPost]
        public ActionResult SaveScript(FormCollection form)
        {

            string query = form.Get("scripttext");
            string nameScript = form.Get("NameScript");

            using (var db = new EvneNoEntities())
            {
                // The name and text are stored exactly as posted, with no checks for empty values
                // or duplicate names.
                var sql = new qmSQL()
                {
                    SQLName = nameScript,
                    SQLScript = query
                };
                db.qmSQL.Add(sql);
                db.SaveChanges();
            }


            return RedirectToAction("Index");
        }


        public ActionResult DeleteSQL(int SQLID)
        {
            using (var db = new EvneNoEntities())
            {
                // Find returns null for an unknown SQLID, and Remove then throws instead of
                // redirecting.
                var sql = db.qmSQL.Find(SQLID);
                db.qmSQL.Remove(sql);
                db.Entry(sql).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }

            return RedirectToAction("Index");
        }

    }

}
