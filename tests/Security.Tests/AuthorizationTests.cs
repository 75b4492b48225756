/*
 * Tests role rules, which are boolean expressions over role names. IsAuthorized looks up the rule
 * the store holds for a context name and evaluates it against a principal, while Parser turns rule
 * text into an expression with NOT binding tightest, then AND, then OR. A null principal has no
 * roles, and text that does not parse throws a FormatException whose message contains the rule.
 */
using System;
using System.Linq;
using Encore.DAL;
using Encore.DataContainers.Security;
using Encore.Security.Authorization;
using Xunit;

namespace Encore.Security.Tests
{
	public class AuthorizationTests
	{
		[Fact]
		public void IsAuthorizedThroughTheContextsRule()
		{
			InMemoryDataAccess data = Setup.Data();
			data.Rules["Records"] = "Clinician AND NOT Auditor";
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			// Nobody is signed in yet, so the rule is refused.
			Assert.False(forms.IsAuthorized("Records"));
			forms.Authenticate("ann", "Secret1");
			Assert.True(forms.IsAuthorized("Records"));
			// The second role, Auditor, fails the NOT Auditor part.
			Assert.False(forms.IsAuthorized("Records", Principal("Clinician", "Auditor")));
			// A context with no rule is refused even for a matching role.
			Assert.False(forms.IsAuthorized("NoRule", Principal("Clinician")));
		}

		[Theory]
		[InlineData("A OR B AND C", true)]
		[InlineData("(A OR B) AND C", false)]
		[InlineData("NOT A AND B", false)]
		[InlineData("NOT (A AND B)", true)]
		[InlineData("NOT NOT A", true)]
		public void NotBindsTightestThenAndThenOr(string rule, bool expected)
		{
			Assert.Equal(expected, new Parser().Parse(rule).Evaluate(Principal("A")));
		}

		[Fact]
		public void NullPrincipalIsInNoRole()
		{
			Assert.True(new Parser().Parse("NOT A").Evaluate(null));
		}

		[Theory]
		[InlineData("A AND")]
		[InlineData("(A OR B")]
		[InlineData("A B")]
		[InlineData(") A")]
		public void RuleThatDoesNotParseThrows(string rule)
		{
			FormatException error = Assert.Throws<FormatException>(() => new Parser().Parse(rule));
			Assert.Contains(rule, error.Message);
		}

		private static EncorePrincipal Principal(params string[] roles)
		{
			return new EncorePrincipal(new EncoreIdentity("someone"), roles.Select(role => new EncoreRoleType { Name = role }).ToList());
		}
	}
}
