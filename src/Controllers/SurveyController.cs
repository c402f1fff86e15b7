/*
 * Handles the logged-in pages for building surveys: creating, editing and deleting a survey, its
 * questions and each question's answer options. Every action opens its own short-lived
 * EvneNoEntities context, reads or changes rows, and then either fills ViewBag for a view or
 * redirects. Records are linked only by integer keys: questions carry SurveyID, answers carry
 * SurveyQuestionID, and fill records point at a survey or a question. Because of these links,
 * deletions gather and remove the child rows as well as the survey or question itself. The acting
 * user's id is read from Session["MagicUser"] wherever it is stored.
 */
using Dorrabex.EvneNo.Web;
using Dorrabex.EvneNo.Web.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    [IsLogged]
    public class SurveyController : Controller
    {
        [IsLogged]
        public ActionResult Index()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // ToList runs each query while the context is still open. The view renders after
                // the using block has disposed the context, so a deferred query would fail at that
                // point.
                List<qmSurvey> Surveys = db.qmSurvey.ToList();
                List<qmBranch> Branches = db.qmBranch.ToList();
                ViewBag.Surveys = Surveys;
                ViewBag.Branches = Branches;
            }
            return View();
        }

        [IsLogged]
        public ActionResult CreateSurvey()
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                List<qmBranch> Branches = db.qmBranch.ToList();
                ViewBag.Branches = Branches;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult CreateSurvey(qmSurvey srv, FormCollection collection)
        {
            // Convert.ToInt32 turns a missing (null) branch field into 0 and throws
            // FormatException on text that is not numeric.
            int BranchID = Convert.ToInt32(collection.Get("BranchID"));
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Only the name, picture and branch are copied from the bound model. The creator,
                // creation time and active flag are always set on the server, whatever the form
                // posted.
                qmSurvey s = new qmSurvey();
                s.BackgroundPicture = srv.BackgroundPicture;
                s.BranchID = BranchID;
                // Session["MagicUser"] holds the id of the logged-in user. It is converted from
                // object, so a missing session value becomes 0.
                s.CreatedUserID = Convert.ToInt32(Session["MagicUser"]);
                s.CreationDate = DateTime.Now;
                s.IsActive = true;
                s.SurveyName = srv.SurveyName;
                db.qmSurvey.Add(s);
                db.SaveChanges();
            }
            return RedirectToAction("/");
        }

        [IsLogged]
        public ActionResult EditSurvey(int SurveyID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmSurvey survey = db.qmSurvey.Find(SurveyID);
                List<qmBranch> Branches = db.qmBranch.ToList();
                ViewBag.survey = survey;
                ViewBag.Branches = Branches;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult EditSurvey(FormCollection form, int SurveyID)
        {
            // The fields are read by their raw form keys, including the "survey." prefix, and not
            // through model binding.
            String BranchID = form.Get("BranchID");
            String SurveyName = form.Get("survey.SurveyName");
            String BackgroundPicture = form.Get("survey.BackgroundPicture");
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Find returns null when the id does not exist, so the property writes below
                // assume the survey is present.
                qmSurvey survey = db.qmSurvey.Find(SurveyID);
                survey.BackgroundPicture = BackgroundPicture;
                survey.BranchID = Convert.ToInt32(BranchID);
                survey.SurveyName = SurveyName;
                // Marking the entity Modified makes EF write every column of the row, not only the
                // three that were changed.
                db.Entry<qmSurvey>(survey).State = EntityState.Modified;
                db.SaveChanges();

                // The log row is saved in a second SaveChanges call. It is written only after the
                // survey update has succeeded, and it records the table name and the action but
                // not which survey was changed.
                db.qmLog.Add(new qmLog()
                {
                    Action = "UPDATE",
                    ActionDate = DateTime.Now,
                    TableName = "qmSurvey",
                    UserID = Convert.ToInt32(Session["MagicUser"]),
                });
                db.SaveChanges();
            }
            return RedirectToAction("", "Survey");
        }

        [IsLogged]
        public ActionResult PrepareDelete(int SurveyID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Collects the same survey, questions, answers, fills and fill answers that
                // DeleteSurvey removes, so the confirmation view can show everything a deletion
                // would take with it.
                var Questions = db.qmSurveyQuestion.Where(x => x.SurveyID == SurveyID).ToList();
                var Answers = new List<qmSurveyAnswer>();
                var FillAnswers = new List<qmSurveyFillAnswer>();
                foreach (var question in Questions)
                {
                    // AddRange enumerates the query at once. That costs two database round trips
                    // per question.
                    Answers.AddRange(db.qmSurveyAnswer.Where(x => x.SurveyQuestionID == question.SurveyQuestionID));
                    FillAnswers.AddRange(db.qmSurveyFillAnswer.Where(x => x.QuestionID == question.SurveyQuestionID));
                }
                var Fills = db.qmSurveyFill.Where(x => x.SurveyID == SurveyID).ToList();
                var Survey = db.qmSurvey.Find(SurveyID);
                ViewBag.Questions = Questions;
                ViewBag.Answers = Answers;
                ViewBag.FillAnswers = FillAnswers;
                ViewBag.Fills = Fills;
                ViewBag.Survey = Survey;
            }
            return View();
        }

        [IsLogged]
        public ActionResult DeleteSurvey(FormCollection form)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // The survey id arrives in a field named txtSegmentID. The expected confirmation
                // number comes from txtSecuru.
                int SurveyID = Convert.ToInt32(form.Get("txtSegmentID"));
                int Secure = Convert.ToInt32(form.Get("txtSecuru"));
                int Entered = 0;
                // An empty or absent txtNumber leaves Entered at 0. For example, txtSecuru "4821"
                // with a blank txtNumber gives 4821 != 0, so nothing is deleted.
                if (form["txtNumber"] != "" && form["txtNumber"] != null)
                {
                    Entered = Convert.ToInt32(form.Get("txtNumber"));
                }
                // If the numbers do not match, the action still redirects and changes nothing, and
                // the user gets no error.
                if (Secure == Entered)
                {
                    var Questions = db.qmSurveyQuestion.Where(x => x.SurveyID == SurveyID).ToList();
                    var Answers = new List<qmSurveyAnswer>();
                    var FillAnswers = new List<qmSurveyFillAnswer>();
                    foreach (var question in Questions)
                    {
                        Answers.AddRange(db.qmSurveyAnswer.Where(x => x.SurveyQuestionID == question.SurveyQuestionID));
                        FillAnswers.AddRange(db.qmSurveyFillAnswer.Where(x => x.QuestionID == question.SurveyQuestionID));
                    }
                    var Fills = db.qmSurveyFill.Where(x => x.SurveyID == SurveyID).ToList();
                    var Survey = db.qmSurvey.Find(SurveyID);
                    // All removals are staged and committed in a single SaveChanges, so EF orders
                    // the deletes by its relationship metadata. If any delete fails, the whole set
                    // is rolled back.
                    db.qmSurveyQuestion.RemoveRange(Questions);
                    db.qmSurveyAnswer.RemoveRange(Answers);
                    db.qmSurveyFillAnswer.RemoveRange(FillAnswers);
                    db.qmSurveyFill.RemoveRange(Fills);
                    db.qmSurvey.Remove(Survey);
                    db.SaveChanges();
                }
            }
            return RedirectToAction("/");
        }

        [IsLogged]
        public ActionResult Question(int SurveyID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // FirstOrDefault yields null for an unknown id. The view then receives a null
                // Survey together with empty question and answer lists.
                qmSurvey survey = db.qmSurvey.Where(x => x.SurveyID == SurveyID).FirstOrDefault();
                var Questions = db.qmSurveyQuestion.Where(x => x.SurveyID == SurveyID).ToList();
                var Answers = new List<qmSurveyAnswer>();
                foreach (var question in Questions)
                {
                    Answers.AddRange(db.qmSurveyAnswer.Where(x => x.SurveyQuestionID == question.SurveyQuestionID).ToList());
                }
                ViewBag.Survey = survey;
                ViewBag.Questions = Questions;
                ViewBag.Answers = Answers;
            }
            return View();
        }

        [IsLogged]
        public ActionResult EditQuestion(int QuestionID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Assumes the question exists, because the next line reads question.SurveyID
                // without a null check.
                qmSurveyQuestion question = db.qmSurveyQuestion.Where(x => x.SurveyQuestionID == QuestionID).FirstOrDefault();
                qmSurvey survey = db.qmSurvey.Where(x => x.SurveyID == question.SurveyID).FirstOrDefault();
                List<qmSurveyAnswer> Answers = db.qmSurveyAnswer.Where(x => x.SurveyQuestionID == QuestionID).ToList();
                ViewBag.Survey = survey;
                ViewBag.Question = question;
                ViewBag.Answers = Answers;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult EditQuestion(int QuestionID, FormCollection form)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmSurveyQuestion question = db.qmSurveyQuestion.Find(QuestionID);
                // The type code maps onto two flags. 0 means an image question: IsImage is set and
                // the posted text is stored as ImageURL. 1 means a commentary question, and 2
                // means a plain text question. Any other value skips the switch, leaves the fields
                // as they were, and still saves.
                int qType = Convert.ToInt32(form.Get("QuestionType"));
                String text = form.Get("QuestionQuestion");
                switch (qType)
                {
                    case 0:
                        question.IsImage = true;
                        question.IsCommentary = false;
                        question.ImageURL = text;
                        // An image question keeps an empty question text. Text questions keep an
                        // empty ImageURL, so only one of the two columns is ever filled.
                        question.Question = "";
                        break;
                    case 1:
                        question.IsImage = false;
                        question.IsCommentary = true;
                        question.ImageURL = "";
                        question.Question = text;
                        break;
                    case 2:
                        question.IsImage = false;
                        question.IsCommentary = false;
                        question.ImageURL = "";
                        question.Question = text;
                        break;
                }
                db.Entry<qmSurveyQuestion>(question).State = EntityState.Modified;
                db.SaveChanges();
                // The redirect sits inside the using block. question.SurveyID is read from the
                // in-memory entity, which stays readable after disposal.
                return RedirectToAction("Question", new { SurveyID = question.SurveyID });
            }
        }

        /// <summary>
        /// Sets only this question's OrderNumber. Other questions are not renumbered, so two of
        /// them can end up with the same position. The action returns the view named after itself.
        /// </summary>
        public ActionResult ChangeQuestionOrder(int QuestionID, int OrderNumber)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmSurveyQuestion question = db.qmSurveyQuestion.Find(QuestionID);
                question.OrderNumber = OrderNumber;
                db.Entry<qmSurveyQuestion>(question).State = EntityState.Modified;
                db.SaveChanges();
            }
            return View();
        }

        /// <summary>
        /// Works like ChangeQuestionOrder but for a single answer option. Sibling answers keep
        /// their order values.
        /// </summary>
        public ActionResult ChangeAnswerOrder(int AnswerID, int OrderNumber)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmSurveyAnswer answer = db.qmSurveyAnswer.Find(AnswerID);
                answer.OrderNumber = OrderNumber;
                db.Entry<qmSurveyAnswer>(answer).State = EntityState.Modified;
                db.SaveChanges();
            }
            return View();
        }

        /// <summary>
        /// Stores the given string as the answer's OptionPicture without checking it. A null
        /// ImageURL clears the picture.
        /// </summary>
        public ActionResult ChangeAnswerImage(int AnswerID, string ImageURL)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                qmSurveyAnswer answer = db.qmSurveyAnswer.Find(AnswerID);
                answer.OptionPicture = ImageURL;
                db.Entry<qmSurveyAnswer>(answer).State = EntityState.Modified;
                db.SaveChanges();
            }
            return View();
        }

        [IsLogged]
        public ActionResult CreateQuestion(int SurveyID)
        {
            // Only passes the survey id through to the form. The post goes to DoCreateQuestion,
            // not to an action of the same name.
            ViewBag.SurveyID = SurveyID;
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult DoCreateQuestion(FormCollection collection)
        {
            int SurveyID = Convert.ToInt32(collection.Get("SurveyID"));
            String Question = collection.Get("QuestionText");
            int OrderNumber = Convert.ToInt32(collection.Get("OrderNumber"));
            int QuestionRenderType = Convert.ToInt32(collection.Get("QuestionRenderType"));
            String ImageURL = collection.Get("ImageURL");
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // This empty instance is replaced in each case. For a render type outside 0–2 it
                // is the object that gets marked Added, so a question with default values would be
                // inserted.
                qmSurveyQuestion q = new qmSurveyQuestion();
                switch (QuestionRenderType)
                {
                    case 0:
                        q = new qmSurveyQuestion()
                        {
                            IsCommentary = false,
                            IsImage = true,
                            OrderNumber = OrderNumber,
                            Question = "",
                            ImageURL = ImageURL,
                            SurveyID = SurveyID,
                        };
                        break;
                    case 1:
                        q = new qmSurveyQuestion()
                        {
                            IsCommentary = true,
                            IsImage = false,
                            OrderNumber = OrderNumber,
                            Question = Question,
                            ImageURL = "",
                            SurveyID = SurveyID,
                        };
                        break;
                    case 2:
                        q = new qmSurveyQuestion()
                        {
                            IsCommentary = false,
                            IsImage = false,
                            OrderNumber = OrderNumber,
                            Question = Question,
                            ImageURL = "",
                            SurveyID = SurveyID,
                        };
                        break;
                }
                // Setting the state to Added attaches the new entity and queues its insert, the
                // same as calling Add.
                db.Entry<qmSurveyQuestion>(q).State = EntityState.Added;
                db.SaveChanges();
            }
            return RedirectToAction("Question", new { SurveyID = SurveyID });
        }

        public ActionResult RemoveQuestion(int QuestionID)
        {
            using (EvneNoEntities db = new EvneNoEntities())
            {
                // Each answer is deleted and committed one at a time before the question itself is
                // removed. A failure partway through leaves the answers already deleted.
                var Answers = db.qmSurveyAnswer.Where(x => x.SurveyQuestionID == QuestionID).ToList();
                foreach (var answer in Answers)
                {
                    db.qmSurveyAnswer.Remove(answer);
                    db.Entry<qmSurveyAnswer>(answer).State = EntityState.Deleted;
                    db.SaveChanges();
                }
                var question = db.qmSurveyQuestion.Find(QuestionID);
                db.qmSurveyQuestion.Remove(question);
                db.Entry<qmSurveyQuestion>(question).State = EntityState.Deleted;
                db.SaveChanges();
                // question.SurveyID is still readable after the delete, because the entity object
                // stays in memory once it has been detached.
                return RedirectToAction("Question", new { SurveyID = question.SurveyID });
            }
        }

        [IsLogged]
        public ActionResult CreateAnswer(int QuestionID)
        {
            ViewBag.QuestionID = QuestionID;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                var question = db.qmSurveyQuestion.Find(QuestionID);
                // Loads every question of the same survey, so the form can offer a target question
                // for the GoToQuestion jump. This assumes QuestionID exists.
                var Questions = db.qmSurveyQuestion.Where(x => x.SurveyID == question.SurveyID).ToList();
                ViewBag.Questions = Questions;
            }
            return View();
        }

        [IsLogged]
        [HttpPost]
        public ActionResult DoCreateAnswer(FormCollection collection)
        {
            int QuestionID = Convert.ToInt32(collection.Get("QuestionID"));
            String Answer = collection.Get("AnswerText");
            int OrderNumber = Convert.ToInt32(collection.Get("OrderNumber"));
            int AnswerRenderType = Convert.ToInt32(collection.Get("AnswerRenderType"));
            int Point = Convert.ToInt32(collection.Get("Point"));
            String ImageURL = collection.Get("ImageURL");
            // A missing or "0" value becomes null, meaning the answer has no jump target. Any
            // other number is stored as the id of the question to go to next.
            int? GotoQuestion = Convert.ToInt32(collection.Get("GoToQuestion"));
            if (GotoQuestion == 0)
                GotoQuestion = null;
            // A blank answer text is stored as "n/a", so image-only options still get a non-empty
            // Answer.
            if (Answer == null || Answer == "")
                Answer = "n/a";

            try
            {
                using (EvneNoEntities db = new EvneNoEntities())
                {
                    qmSurveyAnswer answer = new qmSurveyAnswer();
                    answer.Answer = Answer;
                    answer.DesignXML = "";
                    answer.OptionPicture = ImageURL;
                    answer.OrderNumber = OrderNumber;
                    answer.Point = Point;
                    answer.RenderType = AnswerRenderType;
                    answer.SurveyQuestionID = QuestionID;
                    answer.GoToQuestionID = GotoQuestion;
                    db.qmSurveyAnswer.Add(answer);
                    db.SaveChanges();
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                var errors = ex.EntityValidationErrors.ToList();
                return RedirectToAction("CreateAnswer", new { QuestionID = QuestionID, err = 1 });
            }
            // On success the user returns to the question's edit page, which lists its answers.
            return RedirectToAction("EditQuestion", new { QuestionID = QuestionID });
        }

        public ActionResult RemoveAnswer(int AnswerID)
        {
            int QuestionID = 0;
            using (EvneNoEntities db = new EvneNoEntities())
            {
                var answer = db.qmSurveyAnswer.Find(AnswerID);
                // The question id is captured before the delete. It is not used in the redirect,
                // which goes back to whichever page sent the request.
                QuestionID = answer.SurveyQuestionID;
                db.qmSurveyAnswer.Remove(answer);
                db.Entry<qmSurveyAnswer>(answer).State = EntityState.Deleted;
                db.SaveChanges();
            }
            // Request.UrlReferrer is null when the browser sends no Referer header, and ToString
            // on it would then throw.
            return Redirect(Request.UrlReferrer.ToString());
        }
    }
}
