/*
 * Drives SurveyController through the test site: creating, listing and editing a survey, a delete
 * guarded by a confirmation number that removes the survey's whole dependent tree, and the upkeep
 * of questions and answers. MakeSurvey seeds a branch, a survey and one question, and returns
 * their ids so the other tests can build on them. ReferredContext and ReferredRequest wrap the
 * live HttpContext so that one action call sees a chosen UrlReferrer, and RemoveAnswer's redirect
 * is checked against it. After each action the tests open a new EvneNoEntities context to check
 * the stored rows.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Models;
using Dorrabex.EvneNo.Web.Tests.Harness;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>
    /// The tests inherit Run and Site from WebTest and share MakeSurvey with one another.
    /// </summary>
    public class SurveyTests : WebTest
    {
        /// <summary>The request as a browser sends it from a page: with that page as its referrer.</summary>
        private class ReferredContext : HttpContextWrapper
        {
            /// <summary>
            /// This field is built once, so every read of Request returns the same wrapper.
            /// </summary>
            private readonly HttpRequestBase request;
            public ReferredContext(HttpContext context, string referrer) : base(context) { request = new ReferredRequest(context.Request, new Uri(referrer)); }
            /// <summary>
            /// Overriding Request makes code that reads the context's request see the wrapper.
            /// Every other member comes from the wrapped HttpContext.
            /// </summary>
            public override HttpRequestBase Request { get { return request; } }
        }

        private class ReferredRequest : HttpRequestWrapper
        {
            /// <summary>
            /// This field holds the referrer that UrlReferrer returns, fixed at construction.
            /// </summary>
            private readonly Uri referrer;
            public ReferredRequest(HttpRequest request, Uri referrer) : base(request) { this.referrer = referrer; }
            /// <summary>
            /// Only UrlReferrer is replaced, and every other request member reads through to the
            /// wrapped HttpRequest.
            /// </summary>
            public override Uri UrlReferrer { get { return referrer; } }
        }

        /// <summary>
        /// Returns the survey id, the question id and the branch id at indexes 0, 1 and 2. The
        /// survey is saved before the question is built because the question needs the generated
        /// SurveyID.
        /// </summary>
        internal static int[] MakeSurvey(string name)
        {
            // Only the first id returned by HomeTests.MakeBranch is used, as the survey's branch.
            int branchId = HomeTests.MakeBranch(name)[0];
            using (var db = new EvneNoEntities())
            {
                var survey = new qmSurvey { SurveyName = name, BranchID = branchId, CreationDate = DateTime.Now, CreatedUserID = 1, IsActive = true };
                db.qmSurvey.Add(survey);
                db.SaveChanges();
                // The question text is derived from the survey name, so it is unique for each
                // caller that uses a distinct name.
                var question = new qmSurveyQuestion { SurveyID = survey.SurveyID, Question = name + " question", OrderNumber = 1 };
                db.qmSurveyQuestion.Add(question);
                db.SaveChanges();
                return new[] { survey.SurveyID, question.SurveyQuestionID, branchId };
            }
        }

        [Fact]
        public void SurveyIsCreatedListedAndEdited()
        {
            Run(() =>
            {
                int branchId = HomeTests.MakeBranch("Survey Branch")[0];
                // The second branch gives the edit below a different branch to move the survey to.
                int otherBranch = HomeTests.MakeBranch("Survey Other")[0];
                var create = Site.Get<SurveyController>(c => c.CreateSurvey(), "/Survey/CreateSurvey");
                Assert.Contains("<option value=\"" + branchId + "\">Survey Branch</option>", create.Body);

                // On create the fields use bare names such as SurveyName and BranchID, unlike the
                // edit form further down.
                var form = Site.Form("SurveyName", "Lobby feedback", "BackgroundPicture", "/Upload/bg.png", "BranchID", branchId.ToString());
                var posted = new qmSurvey { SurveyName = "Lobby feedback", BackgroundPicture = "/Upload/bg.png" };
                // The action receives both the bound qmSurvey and the raw FormCollection. BranchID
                // is only in the form, not in the posted object, yet the check below expects it to
                // be stored.
                var page = Site.Post<SurveyController>(c => c.CreateSurvey(posted, new FormCollection(form)), "/Survey/CreateSurvey", form);
                // The create redirect ends in a slash ("/Survey/"), while the edit redirect
                // further down does not ("/Survey").
                Assert.Equal("/Survey/", page.Redirect);

                int id;
                using (var db = new EvneNoEntities())
                {
                    var survey = db.qmSurvey.Single(x => x.SurveyName == "Lobby feedback");
                    id = survey.SurveyID;
                    Assert.Equal(branchId, survey.BranchID);
                    Assert.Equal("/Upload/bg.png", survey.BackgroundPicture);
                    // IsActive and CreatedUserID were not posted, so the action fills them in, and
                    // user 1 is expected as the creator.
                    Assert.True(survey.IsActive);
                    Assert.Equal(1, survey.CreatedUserID);
                }
                var list = Site.Get<SurveyController>(c => c.Index(), "/Survey/Index");
                // Replace turns the CRLF in the expected text into Environment.NewLine, so the
                // expected line break follows the platform running the test.
                Assert.Contains("<td>Lobby feedback</td>\r\n            <td>Survey Branch</td>".Replace("\r\n", Environment.NewLine), list.Body);
                var edit = Site.Get<SurveyController>(c => c.EditSurvey(id), "/Survey/EditSurvey");
                Assert.Contains("name=\"survey.SurveyName\" value=\"Lobby feedback\"", edit.Body);

                // The edit form puts a "survey." prefix on the name and picture but keeps BranchID
                // bare, and the survey id is sent both in the form and as the action argument.
                form = Site.Form("SurveyID", id.ToString(), "survey.SurveyName", "Lobby feedback 2", "survey.BackgroundPicture", "/Upload/bg2.png", "BranchID", otherBranch.ToString());
                page = Site.Post<SurveyController>(c => c.EditSurvey(new FormCollection(form), id), "/Survey/EditSurvey", form);
                Assert.Equal("/Survey", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var survey = db.qmSurvey.Find(id);
                    Assert.Equal("Lobby feedback 2", survey.SurveyName);
                    Assert.Equal("/Upload/bg2.png", survey.BackgroundPicture);
                    Assert.Equal(otherBranch, survey.BranchID);
                    // The update must also leave a qmLog row for the qmSurvey table.
                    Assert.Contains(db.qmLog.ToList(), log => log.Action == "UPDATE" && log.TableName == "qmSurvey");
                }
            });
        }

        [Fact]
        public void DeletingASurveyNeedsTheConfirmationNumberAndRemovesItsTree()
        {
            Run(() =>
            {
                int[] s = MakeSurvey("Doomed");
                int id = s[0];
                using (var db = new EvneNoEntities())
                {
                    // One answer, one fill and one fill answer make up the full tree that the
                    // delete must remove. The first SaveChanges is needed because the fill answer
                    // uses the generated ids of both the answer and the fill.
                    var answer = new qmSurveyAnswer { SurveyQuestionID = s[1], Answer = "Yes", OrderNumber = 1 };
                    var fill = new qmSurveyFill { SurveyID = id, StartTime = DateTime.Now };
                    db.qmSurveyAnswer.Add(answer);
                    db.qmSurveyFill.Add(fill);
                    db.SaveChanges();
                    db.qmSurveyFillAnswer.Add(new qmSurveyFillAnswer { QuestionID = s[1], SurveyAnswerID = answer.SurveyAnswerID, SurveyFillID = fill.SurveyFillID, FillDateTime = DateTime.Now });
                    db.SaveChanges();
                }

                var prepare = Site.Get<SurveyController>(c => c.PrepareDelete(id), "/Survey/PrepareDelete");
                // The confirmation page counts the survey's questions and given answers, one of
                // each here, and carries the survey id in the txtSegmentID input.
                Assert.Contains("<li>1 question(s)</li>", prepare.Body);
                Assert.Contains("<li>1 given answer(s)</li>", prepare.Body);
                Assert.Contains("name=\"txtSegmentID\" value=\"" + id + "\"", prepare.Body);

                // txtNumber differs from txtSecuru, so the survey has to survive. Only the stored
                // row is checked, not the response.
                var wrong = new FormCollection(Site.Form("txtSegmentID", id.ToString(), "txtSecuru", "4321", "txtNumber", "1234"));
                Site.Post<SurveyController>(c => c.DeleteSurvey(wrong), "/Survey/DeleteSurvey", wrong);
                using (var db = new EvneNoEntities())
                    Assert.NotNull(db.qmSurvey.Find(id));

                // With txtNumber equal to txtSecuru the delete goes ahead and redirects to
                // "/Survey/".
                var right = new FormCollection(Site.Form("txtSegmentID", id.ToString(), "txtSecuru", "4321", "txtNumber", "4321"));
                var page = Site.Post<SurveyController>(c => c.DeleteSurvey(right), "/Survey/DeleteSurvey", right);
                Assert.Equal("/Survey/", page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    // LINQ to Entities cannot translate an array index such as s[1] inside a
                    // query, so the id is copied into a local first.
                    int questionId = s[1];
                    Assert.Null(db.qmSurvey.Find(id));
                    Assert.False(db.qmSurveyQuestion.Any(q => q.SurveyID == id));
                    Assert.False(db.qmSurveyAnswer.Any(a => a.SurveyQuestionID == questionId));
                    Assert.False(db.qmSurveyFill.Any(f => f.SurveyID == id));
                    // Fill answers are matched through the question id, since that is the link
                    // they were seeded with.
                    Assert.False(db.qmSurveyFillAnswer.Any(f => f.QuestionID == questionId));
                }
            });
        }

        [Fact]
        public void QuestionsAreCreatedRetypedReorderedAndRemovedWithTheirAnswers()
        {
            Run(() =>
            {
                int id = MakeSurvey("Questions")[0];
                var create = Site.Get<SurveyController>(c => c.CreateQuestion(id), "/Survey/CreateQuestion");
                Assert.Contains("name=\"SurveyID\" value=\"" + id + "\"", create.Body);

                // QuestionRenderType 1 with an empty ImageURL is expected to store a commentary
                // question: IsCommentary is true and IsImage is false.
                var form = new FormCollection(Site.Form("SurveyID", id.ToString(), "QuestionText", "How was the wait?", "OrderNumber", "2", "QuestionRenderType", "1", "ImageURL", ""));
                var page = Site.Post<SurveyController>(c => c.DoCreateQuestion(form), "/Survey/DoCreateQuestion", form);
                // After creating a question, the action returns to that survey's question list,
                // with SurveyID in the query string.
                Assert.Equal("/Survey/Question?SurveyID=" + id, page.Redirect);

                int questionId;
                using (var db = new EvneNoEntities())
                {
                    var question = db.qmSurveyQuestion.Single(q => q.Question == "How was the wait?");
                    questionId = question.SurveyQuestionID;
                    Assert.Equal(id, question.SurveyID);
                    Assert.True(question.IsCommentary);
                    Assert.False(question.IsImage);
                    Assert.Equal(2, question.OrderNumber);
                    // An answer is stored directly, so the removal at the end can show that the
                    // question's answers go with it.
                    db.qmSurveyAnswer.Add(new qmSurveyAnswer { SurveyQuestionID = questionId, Answer = "Short", OrderNumber = 1 });
                    db.SaveChanges();
                }
                var list = Site.Get<SurveyController>(c => c.Question(id), "/Survey/Question");
                Assert.Contains("<td>How was the wait?</td>", list.Body);
                // Each answer is listed with a number in parentheses after it, which is 0 for this
                // one.
                Assert.Contains("<li>Short (0)</li>", list.Body);

                // QuestionType 0 turns the question into an image question. The checks below
                // expect QuestionQuestion to be stored as ImageURL and Question to be cleared to
                // an empty string.
                var edit = new FormCollection(Site.Form("QuestionID", questionId.ToString(), "QuestionType", "0", "QuestionQuestion", "/Upload/Image/smile.png"));
                page = Site.Post<SurveyController>(c => c.EditQuestion(questionId, edit), "/Survey/EditQuestion", edit);
                Assert.Equal("/Survey/Question?SurveyID=" + id, page.Redirect);
                // ChangeQuestionOrder is a GET that returns the plain text OK, and Trim drops the
                // whitespace around it.
                var order = Site.Get<SurveyController>(c => c.ChangeQuestionOrder(questionId, 7), "/Survey/ChangeQuestionOrder");
                Assert.Equal("OK", order.Body.Trim());
                using (var db = new EvneNoEntities())
                {
                    var question = db.qmSurveyQuestion.Find(questionId);
                    Assert.True(question.IsImage);
                    Assert.False(question.IsCommentary);
                    Assert.Equal("/Upload/Image/smile.png", question.ImageURL);
                    Assert.Equal("", question.Question);
                    Assert.Equal(7, question.OrderNumber);
                }

                // RemoveQuestion is also a GET, and it redirects back to the survey's question
                // list.
                page = Site.Get<SurveyController>(c => c.RemoveQuestion(questionId), "/Survey/RemoveQuestion");
                Assert.Equal("/Survey/Question?SurveyID=" + id, page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    Assert.Null(db.qmSurveyQuestion.Find(questionId));
                    Assert.False(db.qmSurveyAnswer.Any(a => a.SurveyQuestionID == questionId));
                }
            });
        }

        [Fact]
        public void AnswersAreCreatedChangedAndRemoved()
        {
            Run(() =>
            {
                int[] s = MakeSurvey("Answers");
                int questionId = s[1];
                int nextQuestion;
                using (var db = new EvneNoEntities())
                {
                    // The second question, with order number 2, serves as a jump target for an
                    // answer.
                    var q = new qmSurveyQuestion { SurveyID = s[0], Question = "Anything else?", OrderNumber = 2, IsCommentary = true };
                    db.qmSurveyQuestion.Add(q);
                    db.SaveChanges();
                    nextQuestion = q.SurveyQuestionID;
                }
                var create = Site.Get<SurveyController>(c => c.CreateAnswer(questionId), "/Survey/CreateAnswer");
                // The answer form lists the other questions as jump targets, each labelled with
                // its order number and text.
                Assert.Contains("<option value=\"" + nextQuestion + "\">2. Anything else?</option>", create.Body);

                // The first answer has text, AnswerRenderType 0, 5 points and GoToQuestion 0. The
                // check below expects a GoToQuestion of 0 to be stored as a null GoToQuestionID.
                var form = new FormCollection(Site.Form("QuestionID", questionId.ToString(), "AnswerText", "Very good", "OrderNumber", "1", "AnswerRenderType", "0",
                    "Point", "5", "ImageURL", "", "GoToQuestion", "0"));
                var page = Site.Post<SurveyController>(c => c.DoCreateAnswer(form), "/Survey/DoCreateAnswer", form);
                // After creating an answer, the action returns to the edit page of the question it
                // belongs to.
                Assert.Equal("/Survey/EditQuestion?QuestionID=" + questionId, page.Redirect);
                // The second answer has AnswerRenderType 1, empty text and an image. It is
                // expected to store Answer as "n/a", the image as OptionPicture and the jump to
                // the second question.
                form = new FormCollection(Site.Form("QuestionID", questionId.ToString(), "AnswerText", "", "OrderNumber", "2", "AnswerRenderType", "1",
                    "Point", "1", "ImageURL", "/Upload/Image/sad.png", "GoToQuestion", nextQuestion.ToString()));
                Site.Post<SurveyController>(c => c.DoCreateAnswer(form), "/Survey/DoCreateAnswer", form);

                int good, other;
                using (var db = new EvneNoEntities())
                {
                    // Sorting by OrderNumber puts the answer posted with order 1 at index 0 and
                    // the one posted with order 2 at index 1.
                    var answers = db.qmSurveyAnswer.Where(a => a.SurveyQuestionID == questionId).OrderBy(a => a.OrderNumber).ToList();
                    Assert.Equal(2, answers.Count);
                    Assert.Equal("Very good", answers[0].Answer);
                    Assert.Equal(5, answers[0].Point);
                    Assert.Null(answers[0].GoToQuestionID);
                    Assert.Equal("n/a", answers[1].Answer);
                    Assert.Equal(nextQuestion, answers[1].GoToQuestionID);
                    Assert.Equal("/Upload/Image/sad.png", answers[1].OptionPicture);
                    good = answers[0].SurveyAnswerID;
                    other = answers[1].SurveyAnswerID;
                }
                var edit = Site.Get<SurveyController>(c => c.EditQuestion(questionId), "/Survey/EditQuestion");
                Assert.Contains("<td>Very good</td>", edit.Body);
                // The edit page builds each answer's remove link from its id.
                Assert.Contains("RemoveAnswer?AnswerID=" + other, edit.Body);

                // Order and image changes are GETs that each answer with OK. Both are checked in
                // the database after the removal.
                Assert.Equal("OK", Site.Get<SurveyController>(c => c.ChangeAnswerOrder(good, 3), "/Survey/ChangeAnswerOrder").Body.Trim());
                Assert.Equal("OK", Site.Get<SurveyController>(c => c.ChangeAnswerImage(good, "/Upload/Image/happy.png"), "/Survey/ChangeAnswerImage").Body.Trim());
                // The removal must redirect here, so this is set as the request's referrer.
                string referrer = "http://localhost/Survey/EditQuestion?QuestionID=" + questionId;
                page = Site.Get<SurveyController>(c =>
                {
                    // Replacing ControllerContext before the call makes RemoveAnswer see
                    // ReferredContext. The existing RouteData is passed on, so the route values
                    // stay the same.
                    c.ControllerContext = new ControllerContext(new ReferredContext(HttpContext.Current, referrer), c.ControllerContext.RouteData, c);
                    return c.RemoveAnswer(other);
                }, "/Survey/RemoveAnswer");
                // RemoveAnswer redirects back to the page that referred the request.
                Assert.Equal(referrer, page.Redirect);
                using (var db = new EvneNoEntities())
                {
                    var answer = db.qmSurveyAnswer.Find(good);
                    // The answer that was not removed keeps the order and image set by the two GET
                    // calls.
                    Assert.Equal(3, answer.OrderNumber);
                    Assert.Equal("/Upload/Image/happy.png", answer.OptionPicture);
                    Assert.Null(db.qmSurveyAnswer.Find(other));
                }
            });
        }
    }
}
