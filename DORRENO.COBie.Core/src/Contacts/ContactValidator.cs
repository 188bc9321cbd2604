/*
 * Checks a bound value against its field's requirement for WPF input validation: an empty value
 * fails only when the field is required.
 */
using DORRENO.COBie.Core.Localization;
using System.Globalization;
using System.Windows.Controls;

namespace DORRENO.COBie.Core.Contacts
{
	public class ContactValidator : ValidationRule
	{
		public ContactField ValidatingField { get; set; }
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			string val = value as string;
			// A null Required counts as optional.
			if (ValidatingField.Required != true)
				return ValidationResult.ValidResult;
			if (string.IsNullOrEmpty(val))
			{
				return new ValidationResult(false, string.Format(CobieResources.Validation_MissingRequiredField, ValidatingField.FieldName));
			}
			return ValidationResult.ValidResult;
		}
	}
}
