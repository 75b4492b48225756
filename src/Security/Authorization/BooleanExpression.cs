using System;
using Encore.DataContainers.Security;

namespace Encore.Security.Authorization
{
	/// <summary>
	/// A parsed authorization rule.
	/// </summary>
	public class BooleanExpression
	{
		private readonly Func<EncorePrincipal, bool> _evaluate;

		internal BooleanExpression(Func<EncorePrincipal, bool> evaluate)
		{
			_evaluate = evaluate;
		}

		/// <summary>
		/// True when the principal satisfies the rule.
		/// </summary>
		public bool Evaluate(EncorePrincipal principal)
		{
			return _evaluate(principal);
		}
	}
}
