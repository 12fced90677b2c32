/*
 * Tracks which bindings currently have validation errors by handling WPF validation error events.
 * ErrorUpdate keeps one entry per binding expression. The first event for a binding adds an entry.
 * Later events go through that binding's filter, which decides when a Removed event drops the
 * entry. HasError is recomputed after every event from whether any entry remains.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;

namespace ZennoLix.Sign.Utility.DataValidator
{
    public class ValidationErrorHandler
    {
        private Dictionary<BindingExpression, ValidationOrderFilter> _validationErrors;

        public Dictionary<BindingExpression, ValidationOrderFilter> ValidationErrors
        {
            get
            {
                return _validationErrors;
            }
        }

        public bool HasError { get; private set; }

        public ValidationErrorHandler()
        {
            HasError = false;

            // The field has no initializer, so this check always creates the dictionary.
            if (_validationErrors == null)
                _validationErrors = new Dictionary<BindingExpression, ValidationOrderFilter>();
        }

        public void ErrorUpdate(ValidationErrorEventArgs errorEventArgs)
        {
            // Dictionary keys cannot be null, so a binding that is not a BindingExpression makes
            // TryGetValue throw.
            var bindingExpr = errorEventArgs.Error.BindingInError as BindingExpression;

            ValidationOrderFilter filter;
            ValidationErrors.TryGetValue(bindingExpr, out filter);

            // The first event for a binding, Added or Removed, creates an entry whose fresh filter
            // allows removal.
            if (filter == null)
                ValidationErrors.Add(bindingExpr, ValidationOrderFilter.Get());
            else if (filter.CheckToRemove(errorEventArgs.Action))
                ValidationErrors.Remove(bindingExpr);

            HasError = ValidationErrors.Count > 0;
        }
    }

    public static class ValidationOrderFilterExtension
    {
        /// <summary>
        /// Trace with a fresh filter: Added then Removed drops the entry at once; Added, Added,
        /// Removed, Removed keeps it after the first Removed and drops it on the second, so a new
        /// error raised before the old one's removal survives that removal.
        /// </summary>
        public static bool CheckToRemove(this ValidationOrderFilter self, ValidationErrorEventAction currentAction)
        {
            bool result = false;

            if (currentAction == ValidationErrorEventAction.Added)
            {
                // NextAction is Removed from Get and is not changed in the shown code, so every
                // Added clears AllowRemove.
                if (self.NextAction != currentAction)
                {
                    self.AllowRemove = false;
                }
            }
            else if (self.AllowRemove)
            {
                result = true;
            }
            else
            {
                // A Removed that arrives while removal is blocked only re-allows it, so the next
                // Removed drops the entry.
                self.AllowRemove = true;
            }

            return result;
        }
    }

    public class ValidationOrderFilter
    {
        public ValidationErrorEventAction NextAction  { get; set; }
        public bool                       AllowRemove { get; set; }
        
        /// <summary>
        /// Each binding gets its own filter instance, so the flags never leak between bindings.
        /// </summary>
        public static ValidationOrderFilter Get()
        {
            return new ValidationOrderFilter 
            { 
                NextAction  = ValidationErrorEventAction.Removed,
                AllowRemove = true 
            };
        }
    }
}
