/*
 * Tests FormsSecurity's account operations against a fresh in-memory store: changing a password
 * and each refusal it reports, days until a password expires, locking and inactive accounts, and
 * the current principal and identity before sign-in, after sign-in and after log-off. Each test
 * calls Setup.Data before Setup.Mechanism, so the mechanism is initialized with a store that holds
 * "ann" with password "Secret1" and the role Clinician.
 */
using System;
using System.Linq;
using Encore.DAL;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;

namespace Encore.Security.Tests
{
	public class AccountTests
	{
		[Fact]
		public void ChangePasswordReplacesTheOldOne()
		{
			Setup.Data();
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			Assert.True(forms.ChangePassword("ann", "Secret1", "Fresh2pass", "Fresh2pass", true).IsValid);
			Assert.Equal(AuthenticationResult.Success, forms.Authenticate("ann", "Fresh2pass"));
			Assert.Equal(AuthenticationResult.InvalidUserNameOrPassword, forms.Authenticate("ann", "Secret1"));
		}

		[Fact]
		public void ChangePasswordRefusals()
		{
			Setup.Data();
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			// Assert.Equal compares whole sequences, so each refusal must yield exactly these keys
			// in this order and nothing else.
			Assert.Equal(new[] { "errInvalidOldPassword" }, Keys(forms.ChangePassword("ann", "Wrong1", "Fresh2pass", "Fresh2pass", true)));
			// This refusal is matched on Message, not Key.
			Assert.Equal(new[] { "confirmMustMatch" }, forms.ChangePassword("ann", "Secret1", "Fresh2pass", "Fresh3pass", true).Select(r => r.Message));
			// Empty new and confirm values are expected to give only the two required keys, with
			// no format refusal added.
			Assert.Equal(new[] { "newPwdRqd", "confirmPwdRqd" }, Keys(forms.ChangePassword("ann", "Secret1", "", "", false)));
			// "fresh2pass" differs from the accepted "Fresh2pass" only by its missing capital
			// letter.
			Assert.Equal(new[] { "ExceptionPasswordFormat" }, Keys(forms.ChangePassword("ann", "Secret1", "fresh2pass", "fresh2pass", true)));
			// "Joanne2pass" holds the user name "ann" inside "Joanne".
			Assert.Equal(new[] { "ExceptionPasswordContainsUserName" }, Keys(forms.ChangePassword("ann", "Secret1", "Joanne2pass", "Joanne2pass", true)));
			// This change succeeds because every earlier call in this test was refused, so ann's
			// password is still "Secret1".
			Assert.True(forms.ChangePassword("ann", "Secret1", "Fresh2pass", "Fresh2pass", false).IsValid);
			// Going back from "Fresh2pass" to the earlier "Secret1" is refused because "Secret1"
			// is in the history.
			Assert.Equal(new[] { "errPasswordExistsInHistory" }, Keys(forms.ChangePassword("ann", "Fresh2pass", "Secret1", "Secret1", false)));
			// An empty user name throws instead of returning validation results.
			Assert.Throws<ArgumentException>(() => forms.ChangePassword("", "Secret1", "Fresh2pass", "Fresh2pass", false));
		}

		private static string[] Keys(ValidationResults results)
		{
			return results.Select(result => result.Key).ToArray();
		}

		[Fact]
		public void DaysUntilPasswordExpires()
		{
			InMemoryDataAccess.User user = Setup.Data().AddUser("bob", "Builder22");
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			// bob has no maximum password age set yet, so the result is -1.
			Assert.Equal(-1, forms.GetDaysUntilPasswordExpires("bob"));
			user.PasswordMaxAgeInDays = 30;
			user.LastPasswordChangeUTC = DateTime.UtcNow.AddDays(-10);
			// With a 30-day maximum and a change 10 days ago, 30 - 10 = 20 days remain.
			Assert.Equal(20, forms.GetDaysUntilPasswordExpires("bob"));
			// WinSecurity gives -1 for the same user.
			Assert.Equal(-1, Setup.Mechanism<WinSecurity>().GetDaysUntilPasswordExpires("bob"));
		}

		[Fact]
		public void LockingAndInactiveAccounts()
		{
			InMemoryDataAccess data = Setup.Data();
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			forms.LockUserAccount("ann");
			Assert.True(forms.IsUserAccountLocked("ann"));
			// The lock wins over a correct password.
			Assert.Equal(AuthenticationResult.LockedAccount, forms.Authenticate("ann", "Secret1"));
			forms.UnlockUserAccount("ann");
			Assert.False(forms.IsUserAccountLocked("ann"));
			Assert.False(forms.IsUserAccountInactive("ann"));
			// Inactivity comes from the profile's Status and is separate from the lock flag.
			data.GetProfile("ann").Status = UserStatus.Inactive;
			Assert.True(forms.IsUserAccountInactive("ann"));
			Assert.Throws<ArgumentException>(() => forms.LockUserAccount(null));
		}

		[Fact]
		public void CurrentUserSignedInAndNot()
		{
			Setup.Data();
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			// Before sign-in there is no principal, and CurrentIdentity falls back to the Windows
			// account running the tests, unauthenticated, with company 0.
			Assert.Null(forms.CurrentPrincipal);
			Assert.Equal(Setup.WindowsUser, forms.CurrentIdentity.Name);
			Assert.False(forms.CurrentIdentity.IsAuthenticated);
			Assert.Equal(0, forms.CurrentUserCompanyID);
			forms.Authenticate("ann", "Secret1");
			Assert.Equal("ann", forms.CurrentPrincipal.Identity.Name);
			Assert.Equal("ann", forms.CurrentIdentity.Name);
			Assert.Equal(1, forms.CurrentUserCompanyID);
		}

		[Fact]
		public void LogOffRemovesThePrincipal()
		{
			Setup.Data();
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			forms.Authenticate("ann", "Secret1");
			forms.LogOff();
			Assert.Null(forms.CurrentPrincipal);
		}
	}
}
