/*
 * Validation attribute that checks a value as an email address only while another property of the
 * same object equals a given value. On each call, IsValid finds that property by reflection on the
 * object being validated. If the condition does not hold, any value passes.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ElviNex.Validation
{
    public class EmailAddressIfAttribute : ValidationAttribute
    {
        private string DependentProperty { get; set; }
        private object TargetValue { get; set; }
        private readonly EmailAddressAttribute InnerAttribute = new EmailAddressAttribute();
        
        public EmailAddressIfAttribute(string dependentProperty, object targetValue)
        {
            DependentProperty = dependentProperty;
            TargetValue = targetValue;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            PropertyInfo field = validationContext.ObjectType.GetProperty(DependentProperty);
            if (field != null)
            {
                var dependentValue = field.GetValue(validationContext.ObjectInstance, null);
                // Null matches only null. Otherwise Equals on the property value decides, so a
                // boxed true matches a target of true but not the string "true".
                if ((dependentValue == null && TargetValue == null) || (dependentValue != null && dependentValue.Equals(TargetValue)))
                {
                    if (!InnerAttribute.IsValid(value))
                    {
                        // The default text is written into ErrorMessage itself, so it stays set
                        // for later calls on the same attribute instance.
                        if (ErrorMessage == null)
                            ErrorMessage = validationContext.DisplayName + " is required.";
                        return new ValidationResult(ErrorMessage, new[] { validationContext.MemberName });
                    }
                }
                return ValidationResult.Success;
            }
            // A property name that does not exist fails validation, with that name formatted into
            // the message.
            return new ValidationResult(FormatErrorMessage(DependentProperty));
        }
    }
}
