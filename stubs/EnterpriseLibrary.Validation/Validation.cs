// Stand-in for Microsoft Enterprise Library's Validation block, which no package registry here serves.
// It holds only the members that Encore calls, written from those callers.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
	/// <summary>
	/// One validation failure.
	/// </summary>
	public class ValidationResult
	{
		/// <summary>
		/// Creates a result.
		/// </summary>
		public ValidationResult(string message, object target, string key, string tag, Validator validator)
		{
			Message = message;
			Key = key;
		}

		/// <summary>
		/// The message of the failure.
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// The key of the failure.
		/// </summary>
		public string Key { get; private set; }
	}

	/// <summary>
	/// The failures found by one or more validators.
	/// </summary>
	public class ValidationResults : IEnumerable<ValidationResult>
	{
		private readonly List<ValidationResult> _results = new List<ValidationResult>();

		/// <summary>
		/// True when no failure was added.
		/// </summary>
		public bool IsValid
		{
			get { return _results.Count == 0; }
		}

		/// <summary>
		/// Adds a failure.
		/// </summary>
		public void AddResult(ValidationResult validationResult)
		{
			_results.Add(validationResult);
		}

		/// <summary>
		/// Enumerates the failures.
		/// </summary>
		public IEnumerator<ValidationResult> GetEnumerator()
		{
			return _results.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Base of all validators.
	/// </summary>
	public abstract class Validator
	{
		/// <summary>
		/// The message of the failures this validator adds.
		/// </summary>
		public string MessageTemplate { get; set; }

		/// <summary>
		/// Validates the target, adding each failure to the results.
		/// </summary>
		public abstract void Validate(object target, ValidationResults validationResults);
	}
}
