/*
 * Runs each form validator through BaseController.Validate, as the controllers do, against a fresh
 * ModelStateDictionary. It then reads the errors that call left under keys of the form
 * "Property.Member", so each test checks both the pass or fail verdict and which field got which
 * message.
 */
using Dorrabex.EvneNo.Web.Controllers;
using Dorrabex.EvneNo.Web.Domain.Validators;
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using Dorrabex.EvneNo.Web.Models;
using System.Linq;
using System.Web.Mvc;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>The validators' rules, through BaseController.Validate as the controllers use them.</summary>
    public class ValidatorTests
    {
        /// <summary>
        /// Asserts the verdict Validate returns and hands the state back so the caller can look at
        /// the error keys. A new ModelStateDictionary per call keeps errors from an earlier check
        /// out of the next one.
        /// </summary>
        private static ModelStateDictionary Check<TViewModel, TValidator>(TViewModel model, TValidator validator, bool valid)
            where TValidator : FluentValidation.AbstractValidator<TViewModel>
        {
            var state = new ModelStateDictionary();
            Assert.Equal(valid, new BaseController().Validate(model, validator, state));
            return state;
        }

        /// <summary>
        /// Contrast and display ID are the only inputs. The protocol and the three timing fields
        /// stay fixed at "P1" and 10 so they cannot cause a failure.
        /// </summary>
        private static CounterDisplayViewModel CounterDisplay(int contrast, int displayId)
        {
            return new CounterDisplayViewModel
            {
                CounterDisplay = new qmCounterDisplay { Protocol = "P1", Contrast = contrast, DisplayID = displayId, DimmingTime = 10, ArabicTime = 10, ScrollMessageTime = 10 }
            };
        }

        [Fact]
        public void CounterDisplayContrastAndIdBoundsAreExclusive()
        {
            // 175 with ID 1 and 253 with ID 99 pass. 174 with ID 100 fails with exactly one error
            // on each field, as Single demands, even though the message names 175 to 255 and 1 to
            // 99.
            Check(CounterDisplay(175, 1), new CounterDisplayValidator(), true);
            Check(CounterDisplay(253, 99), new CounterDisplayValidator(), true);
            var state = Check(CounterDisplay(174, 100), new CounterDisplayValidator(), false);
            Assert.Equal("Value must be between 175 and 255", state["CounterDisplay.Contrast"].Errors.Single().ErrorMessage);
            Assert.Equal("Value must be between 1 and 99", state["CounterDisplay.DisplayID"].Errors.Single().ErrorMessage);
        }

        [Fact]
        public void CustomerNeedsAPasswordAndAWellFormedMail()
        {
            // A default CustomerViewModel with only a password set passes. A malformed mail and a
            // whitespace-only password then each add exactly one error under their own key.
            var model = new CustomerViewModel();
            model.Customer.Password = "A1B2C3D4";
            Check(model, new CustomerValidator(), true);
            model.Customer.EMail = "not-a-mail";
            model.Customer.Password = " ";
            var state = Check(model, new CustomerValidator(), false);
            Assert.Equal("Please ensure you have entered correct e-mail format", state["Customer.EMail"].Errors.Single().ErrorMessage);
            Assert.Equal("You need to generate new password.", state["Customer.Password"].Errors.Single().ErrorMessage);
        }

        [Fact]
        public void ChangingThePasswordNeedsTheOldOne()
        {
            var model = new ProfileViewModel { Password = "new", ConfirmPassword = "new" };
            model.User.FullName = "Ada";
            model.User.Gender = "F";
            Check(model, new ProfileValidator(), true);
            // The same model that ProfileValidator accepts fails ChangePasswordValidator. Its only
            // error key is OldPassword, which the model never sets.
            var state = Check(model, new ChangePasswordValidator(), false);
            Assert.Equal("OldPassword", state.Keys.Single());
        }
    }
}
