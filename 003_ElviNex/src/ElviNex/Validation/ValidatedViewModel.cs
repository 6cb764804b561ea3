/*
 * Base Caliburn.Micro screen that answers WPF's IDataErrorInfo queries from data-annotation
 * attributes. The indexer validates one named property and returns its first error. Error asks the
 * indexer about each public property declared on the concrete type and returns the first message
 * found. IsValid validates the whole object at once.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace ElviNex.Validation
{
    public class ValidatedViewModel : Screen, IDataErrorInfo
    {
        public virtual string this[string columnName]
        {
            get
            {
                List<ValidationResult> results = new List<ValidationResult>();
                // The named property must exist on the runtime type, because pInfo is used without
                // a null check below.
                PropertyInfo pInfo = GetType().GetProperty(columnName);
                Contract.Assert(null != pInfo);
                ValidationContext context = new ValidationContext(this)
                {
                    MemberName = columnName
                };
                bool isValid = Validator.TryValidateProperty(
                    pInfo.GetValue(this),
                    context,
                    results);
                if (isValid)
                    return null;
                else
                    return results.First().ErrorMessage;
            }
        }

        public virtual string Error
        {
            get
            {
                // DeclaredOnly skips inherited properties, so properties from Screen and from any
                // base view model are not checked here.
                PropertyInfo[] properties = GetType().GetProperties(BindingFlags.DeclaredOnly |
                      BindingFlags.Instance |
                      BindingFlags.Public);
                foreach (PropertyInfo pInfo in properties)
                {
                    string msg = this[pInfo.Name];
                    if (null != msg)
                    {
                        return msg;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Checks if the object is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                List<ValidationResult> results = new List<ValidationResult>();
                // Passing true checks every validation attribute, not only Required.
                return Validator.TryValidateObject(this, new ValidationContext(this), results, true);
            }
        }
    }
}
