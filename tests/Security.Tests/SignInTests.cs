/*
 * Tests signing in. The factory is expected to map each AuthenticationType to its mechanism. Forms
 * sign-in is expected to put the principal on the thread, to return each failure result in a fixed
 * order of precedence, and to lock out after repeated recent failures. Win and Basic are expected
 * to sign in the current account without a password.
 */
using System;
using System.Threading;
using Encore.DAL;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Profile;
using Encore.DataContainers.Security;
using Encore.DI;
using Xunit;

namespace Encore.Security.Tests
{
	public class SignInTests
	{
		[Fact]
		public void FactoryPicksTheSystemMechanismAndFallsBackToForms()
		{
			Assert.IsType<WinSecurity>(GetInstance(AuthenticationType.Application));
			Assert.IsType<BasicSecurity>(GetInstance(AuthenticationType.ApplicationBasic));
			Assert.IsType<FormsSecurity>(GetInstance(AuthenticationType.ApplicationForms));
			// Setup.Data clears the factory's cached instance, so the store can be replaced before
			// the factory next chooses.
			Setup.Data(AuthenticationType.Application);
			DIContext.Register("SecurityDataAccess", new object());
			// With a store of the wrong type registered, the factory returns FormsSecurity even
			// though the type is Application.
			Assert.IsType<FormsSecurity>(SecurityFactory.GetSecurityBaseInstance());
		}

		private static SecurityBase GetInstance(AuthenticationType type)
		{
			Setup.Data(type);
			return SecurityFactory.GetSecurityBaseInstance();
		}

		[Fact]
		public void FormsSignInPutsThePrincipalOnTheThread()
		{
			InMemoryDataAccess data = Setup.Data();
			// The preference at key 7 and the company-level PatientGroupEnabled setting are
			// expected to show up on the signed-in identity.
			data.AddUser("bob", "Builder22", "Clinician", "Admin").Preferences[7] = "compact";
			data.SetEntitySetting(EntityHierarchyLevel.Company, 1, EntitySettingDefinitions.PatientGroupEnabled, true);
			Assert.Equal(AuthenticationResult.Success, SecurityFactory.GetSecurityBaseInstance().Authenticate("bob", "Builder22"));
			EncorePrincipal principal = (EncorePrincipal)Thread.CurrentPrincipal;
			Assert.True(principal.IsInRole("Admin") && principal.Identity.IsAuthenticated);
			Assert.Equal("compact", principal.EncoreIdentity.UserPreferences[7]);
			Assert.True(principal.EncoreIdentity.IsPatientGroupFilterEnabled);
		}

		[Fact]
		public void FormsResults()
		{
			InMemoryDataAccess.User user = Setup.Data().AddUser("cy", "Secret1", "Clinician");
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			Assert.Equal(AuthenticationResult.InvalidUserNameOrPassword, forms.Authenticate("nobody", "Secret1"));
			Assert.Equal(AuthenticationResult.InvalidUserNameOrPassword, forms.Authenticate("cy", "Wrong1"));
			// A password changed five years ago still works while no maximum age is set.
			user.LastPasswordChangeUTC = DateTime.UtcNow.AddYears(-5);
			Assert.Equal(AuthenticationResult.Success, forms.Authenticate("cy", "Secret1"));
			user.PasswordMaxAgeInDays = 30;
			Assert.Equal(AuthenticationResult.PasswordExpired, forms.Authenticate("cy", "Secret1"));
			user.Profile.Status = UserStatus.Inactive;
			// The results show precedence: locked beats inactive, which beats expired.
			Assert.Equal(AuthenticationResult.ActiveFlagFalse, forms.Authenticate("cy", "Secret1"));
			user.Profile.Locked = true;
			Assert.Equal(AuthenticationResult.LockedAccount, forms.Authenticate("cy", "Secret1"));
		}

		[Fact]
		public void RepeatedFailedFormsSignInsLockTheAccount()
		{
			Setup.Data();
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			// i runs 1 to 4, so four failures return the normal result and the fifth locks the
			// account.
			for (int i = 1; i < 5; i++)
				Assert.Equal(AuthenticationResult.InvalidUserNameOrPassword, forms.Authenticate("ann", "Wrong1"));
			Assert.Equal(AuthenticationResult.LockedAccount, forms.Authenticate("ann", "Wrong1"));
			// Once locked, even the correct password is refused.
			Assert.Equal(AuthenticationResult.LockedAccount, forms.Authenticate("ann", "Secret1"));
		}

		[Fact]
		public void LockoutOnlyForInteractiveUsersWithinThirtyMinutes()
		{
			InMemoryDataAccess data = Setup.Data();
			data.AddUser("svc", "Service1", "Service");
			InMemoryDataAccess.User old = data.AddUser("old", "Secret1", "Clinician");
			// Four failures older than thirty minutes do not count, so one more wrong password
			// does not lock "old".
			for (int i = 0; i < 4; i++)
				old.FailedLogins.Add(DateTime.UtcNow.AddMinutes(-31));
			FormsSecurity forms = Setup.Mechanism<FormsSecurity>();
			// svc holds only the Service role, which fails the InteractiveLogin rule Setup sets to
			// Clinician, so six failures never lock it.
			for (int i = 0; i < 6; i++)
				Assert.Equal(AuthenticationResult.InvalidUserNameOrPassword, forms.Authenticate("svc", "Wrong1"));
			Assert.Equal(AuthenticationResult.InvalidUserNameOrPassword, forms.Authenticate("old", "Wrong1"));
			Assert.Equal(AuthenticationResult.Success, forms.Authenticate("svc", "Service1"));
		}

		[Theory]
		[InlineData(typeof(WinSecurity), "Win")]
		[InlineData(typeof(BasicSecurity), "Basic")]
		public void WindowsAndBasicSignInOfTheCurrentUser(Type mechanismType, string authenticationType)
		{
			// The stored password is never checked, because Authenticate() takes no credentials
			// and signs in the current account.
			Setup.Data().AddUser(Setup.WindowsUser, "unused", "Clinician");
			SecurityBase security = Setup.Mechanism(mechanismType);
			Assert.Equal(AuthenticationResult.Success, security.Authenticate());
			Assert.Equal(Setup.WindowsUser, security.CurrentIdentity.Name);
			// Each mechanism stamps its own AuthenticationType on the identity.
			Assert.Equal(authenticationType, security.CurrentIdentity.AuthenticationType);
			Assert.True(security.CurrentPrincipal.IsInRole("Clinician"));
		}

		[Theory]
		[InlineData(typeof(WinSecurity))]
		[InlineData(typeof(BasicSecurity))]
		public void WindowsAndBasicRefuseLockedInactiveAndUnknownUsers(Type mechanismType)
		{
			InMemoryDataAccess data = Setup.Data();
			SecurityBase security = Setup.Mechanism(mechanismType);
			// The current account is not in the store yet, so it is reported as an invalid user
			// name or password.
			Assert.Equal(AuthenticationResult.InvalidUserNameOrPassword, security.Authenticate());
			InMemoryDataAccess.User user = data.AddUser(Setup.WindowsUser, "unused", "Clinician");
			user.Profile.Status = UserStatus.Inactive;
			Assert.Equal(AuthenticationResult.ActiveFlagFalse, security.Authenticate());
			user.Profile.Locked = true;
			Assert.Equal(AuthenticationResult.LockedAccount, security.Authenticate());
			// None of the refused sign-ins leaves a principal behind.
			Assert.Null(security.CurrentPrincipal);
		}
	}
}
