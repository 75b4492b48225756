/*
 * Builds the shared state each test needs. Data clears the thread principal and registers a new
 * in-memory store under all three data-access names. It then registers one initialized instance of
 * each mechanism and clears SecurityFactory's cached instance, so the next factory call chooses
 * again for the new store's AuthenticationType.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Encore.DAL;
using Encore.DataContainers;
using Encore.DI;
using Encore.Security;
using Xunit;

// DIContext and SecurityFactory's chosen instance are static: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Encore.Security.Tests
{
	/// <summary>
	/// Joins Security as the calling program does: the in-memory store and the three mechanisms in DIContext.
	/// </summary>
	internal static class Setup
	{
		/// <summary>
		/// Read once; tests add a user with this name so that the Win and Basic mechanisms, which
		/// sign in the current account, can find it.
		/// </summary>
		public static readonly string WindowsUser = WindowsIdentity.GetCurrent().Name;

		public static InMemoryDataAccess Data(AuthenticationType type = AuthenticationType.ApplicationForms)
		{
			// Clears any principal a previous test's sign-in left on the thread.
			Thread.CurrentPrincipal = null;
			InMemoryDataAccess data = new InMemoryDataAccess(type);
			data.AddUser("ann", "Secret1", "Clinician");
			data.Rules["InteractiveLogin"] = "Clinician";
			DIContext.Register("SecurityDataAccess", data);
			DIContext.Register("UserDataAccess", data);
			DIContext.Register("AppConfigDataAccess", data);
			DIContext.Register("FormsSecurityAdmin", Mechanism<FormsSecurity>());
			DIContext.Register("WindowsSecurityAdmin", Mechanism<WinSecurity>());
			DIContext.Register("BasicSecurityAdmin", Mechanism<BasicSecurity>());
			// Without this reset, the factory would keep returning the instance from a previous
			// test.
			typeof(SecurityFactory).GetField("_secBase", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			return data;
		}

		public static T Mechanism<T>() where T : SecurityBase
		{
			return (T)Mechanism(typeof(T));
		}

		public static SecurityBase Mechanism(Type mechanismType)
		{
			SecurityBase mechanism = (SecurityBase)Activator.CreateInstance(mechanismType);
			// Each mechanism is initialized before it is returned, so callers get it ready to use.
			mechanism.Initialize();
			return mechanism;
		}
	}
}
