/*
 * Chooses one SecurityBase for the process and caches it. On the first call it asks the security
 * data access for the system authentication type, resolves the matching DI object and keeps it for
 * later calls. If that lookup throws, it logs the error and uses forms security.
 */
using System;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.Logger;
using Encore.DI;

namespace Encore.Security
{
	/// <summary>
	/// Interop between security services and configuration utlities
	/// </summary>
	public static class SecurityFactory
	{
		/// <summary>
		/// This is set on the first call and returned unchanged after that, because nothing here
		/// resets it.
		/// </summary>
		private static SecurityBase _secBase = null;

		public static SecurityBase GetSecurityBaseInstance()
		{		
			if (_secBase == null)
			{
				// failsafe - if there's an exception, default to forms auth
				AuthenticationType at = AuthenticationType.ApplicationForms;

				try
				{
					ISecurityDataAccess sda = (ISecurityDataAccess)DIContext.GetObject("SecurityDataAccess");
					at = sda.GetSystemAuthenticationType();
				}
				catch (Exception)
				{
					Log.LogError("An error occurred retrieving the system authentication type.  Defaulting to Forms authentication.", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
				}

				// Any other value maps to FormsSecurityAdmin, including the ApplicationForms
				// fallback.
				switch (at)
				{
					case AuthenticationType.Application:
						_secBase = (SecurityBase)DIContext.GetObject("WindowsSecurityAdmin");
						break;
					case AuthenticationType.ApplicationBasic:
						_secBase = (SecurityBase)DIContext.GetObject("BasicSecurityAdmin");
						break;
					default:
						_secBase = (SecurityBase)DIContext.GetObject("FormsSecurityAdmin");
						break;
				}
			}

			return _secBase;
		}
	}
}
