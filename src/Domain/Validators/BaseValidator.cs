/*
 * Shared FluentValidation base whose constraint limits validated types to BaseViewModel
 * descendants; it adds no rules itself.
 */
using Dorrabex.EvneNo.Web.Domain.Viewmodels;
using FluentValidation;

namespace Dorrabex.EvneNo.Web.Domain.Validators
{
    public class BaseValidator<TEntity> : AbstractValidator<TEntity> where TEntity : BaseViewModel
    {
        public BaseValidator()
        {
        }
    }
}
