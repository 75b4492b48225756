/*
 * Seeds one in-memory store with users, rules and a company setting, registers it and three
 * mechanisms in DIContext by name, and initializes each mechanism before asking SecurityFactory
 * for one. The sign-in result decides whether the rule check and the password-expiry query run.
 */
using System;
using System.Security.Principal;
using Encore.DAL;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Profile;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Security;

namespace Encore.Examples.Login
{
	/// <summary>
	/// Does the calling program's part: sets up Security, signs in, checks a rule and logs off.
	/// Forms sign-in with a user name and password on the command line, else Windows sign-in of the current user.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Runs the example.
		/// </summary>
		public static void Main(string[] args)
		{
			// One or more arguments select ApplicationForms and none selects Application; the same
			// test on args.Length picks the Authenticate overload below.
			InMemoryDataAccess data = new InMemoryDataAccess(args.Length > 0 ? AuthenticationType.ApplicationForms : AuthenticationType.Application);
			data.AddUser("alice", "Wonderland1", "Clinician", "Admin").PasswordMaxAgeInDays = 90;
			data.AddUser("bob", "Builder22", "Clinician");
			data.AddUser(WindowsIdentity.GetCurrent().Name, "unused", "Clinician");
			data.Rules["InteractiveLogin"] = "Clinician OR Admin";
			// NOT binds tighter than AND, so this reads Clinician AND (NOT Auditor): a principal
			// holding only Clinician passes.
			data.Rules["PatientRecords"] = "Clinician AND NOT Auditor";
			data.SetEntitySetting(EntityHierarchyLevel.Company, 1, EntitySettingDefinitions.PatientGroupEnabled, true);

			// The one store object is registered under three names, so each name yields the same
			// instance; a later Register under a name replaces it.
			DIContext.Register("SecurityDataAccess", data);
			DIContext.Register("UserDataAccess", data);
			DIContext.Register("AppConfigDataAccess", data);
			SecurityBase[] mechanisms = { new FormsSecurity(), new WinSecurity(), new BasicSecurity() };
			DIContext.Register("FormsSecurityAdmin", mechanisms[0]);
			DIContext.Register("WindowsSecurityAdmin", mechanisms[1]);
			DIContext.Register("BasicSecurityAdmin", mechanisms[2]);
			foreach (SecurityBase mechanism in mechanisms)
				mechanism.Initialize();

			SecurityBase security = SecurityFactory.GetSecurityBaseInstance();
			// With only a user name given, the password passed is null.
			AuthenticationResult result = args.Length > 0 ? security.Authenticate(args[0], args.Length > 1 ? args[1] : null) : security.Authenticate();
			Console.WriteLine(security.GetType().Name + " sign-in: " + result);
			if (result != AuthenticationResult.Success)
				return;

			string userName = security.CurrentIdentity.Name;
			Console.WriteLine(userName + " authorized for PatientRecords: " + security.IsAuthorized("PatientRecords"));
			Console.WriteLine("Days until the password expires: " + security.GetDaysUntilPasswordExpires(userName));
			security.LogOff();
		}
	}
}
