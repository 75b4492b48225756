using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.Validation
{
	/// <summary>
	/// Fails a password that is null or empty, keyed by its MessageTemplate.
	/// </summary>
	public class PasswordFormatValidator : Validator
	{
		/// <summary>
		/// Validates the password.
		/// </summary>
		public override void Validate(object target, ValidationResults validationResults)
		{
			if (string.IsNullOrEmpty(target as string))
				validationResults.AddResult(new ValidationResult(MessageTemplate, target, MessageTemplate, null, this));
		}
	}

	/// <summary>
	/// Fails a password shorter than 8 characters or without an upper-case letter, a lower-case letter and a digit.
	/// </summary>
	public class EnhancedPasswordFormatValidator : Validator
	{
		/// <summary>
		/// Validates the password.
		/// </summary>
		public override void Validate(object target, ValidationResults validationResults)
		{
			string password = target as string ?? string.Empty;
			if (password.Length < 8 || !password.Any(char.IsUpper) || !password.Any(char.IsLower) || !password.Any(char.IsDigit))
				validationResults.AddResult(new ValidationResult("ExceptionPasswordFormat", target, "ExceptionPasswordFormat", null, this));
		}
	}
}
