using System;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.Utilities;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.Logger;
using Encore.DI;
using System.Threading;
using System.Security.Principal;

namespace Encore.Security
{
	/// <summary>
	/// Implementation of the windows only security.
	/// </summary>
	public class WinSecurity : SecurityBase
	{
		/// <summary>
		/// True.
		/// </summary>
		/// <returns></returns>
		public override bool IsWindowsAuthentication()
		{
			return true;
		}

		/// <summary>
		/// Authenticate the Windows user against the database.
		/// </summary>
		/// <returns></returns>
		public override AuthenticationResult Authenticate()
		{
			// Failsafe
			string userId = "Unknown";

			try
			{
				// Audit the id of the logged in user.
				userId = WindowsIdentity.GetCurrent().Name;

				// Get the profile
				UserPersonProfile upp = _iuda.GetProfile(userId);
				
				// Check loaded data
				if (upp != null)
				{
					// Locked account ?
					if (upp.Locked.Equals(true))
					{
						LogAuthEvent(upp.Username, AuthenticationResult.LockedAccount, this.GetType());
						return AuthenticationResult.LockedAccount;
					}
					else if( upp.Status == UserStatus.Inactive )
					{							
						LogAuthEvent( upp.Username, AuthenticationResult.ActiveFlagFalse, this.GetType());
						return AuthenticationResult.ActiveFlagFalse;
					}
					else
					{
						// Create the EncoreIdentity
						EncoreIdentity identity = new EncoreIdentity(upp.Username);

						identity.UserId = upp.WhoAmI.Id;
						identity.CompanyId = upp.WhoAmI.PersonsOffice.ParentCompany.Id;
						identity.CompanyType = upp.WhoAmI.PersonsOffice.ParentCompany.Type;
						identity.OfficeType = upp.WhoAmI.PersonsOffice.Type;
						identity.PatientAccessFilter = upp.PatientAccessFilter;
						identity.OfficeId = upp.WhoAmI.PersonsOffice.Id;
						identity.OfficeCountry = upp.WhoAmI.PersonsOffice.Address.Country.EnumTypeTo<Country>();
						identity.MarkAuthenticated("Win");
						identity.PersonGuid = upp.WhoAmI.GUID;
						
						//Lets add the user preferences to the identity
						try
						{
							identity.UserPreferences = _iuda.GetUserPreferences(identity.UserId);
						}
						catch (Exception ex)
						{
							identity.UserPreferences = new System.Collections.Generic.Dictionary<int, object>();
							Log.LogError("Unable to retrieve user preferences from database. Non fatal error preferences will go to default values", ex, this.GetType());
						}
						
						// Create the EncorePrincipal
						Thread.CurrentPrincipal = this.CreatePrincipal(identity);
						
						//Audit successfull login
						AuditAuthEvent(identity, UserAction.LoginWithAppCredentials);

						// Insert Login History
						this.InsertSuccessfulLogin(identity);

						LogAuthEvent(identity.Name, AuthenticationResult.Success, this.GetType());
						return AuthenticationResult.Success;
					}
				}

				LogAuthEvent(userId, AuthenticationResult.InvalidUserNameOrPassword, this.GetType());
			}
			catch (Exception ex)
			{
				throw new System.Security.SecurityException("Authenticate failed for Windows user " + userId, ex);
			}

			// Default return value on exit.
			return AuthenticationResult.InvalidUserNameOrPassword;
		}

		/// <summary>
		/// Not implemented.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="hashedPassword">The hashed password.</param>
		/// <returns></returns>
		public override AuthenticationResult Authenticate(string userName, byte[] hashedPassword)
		{
			// no such thing as an authenticated password in this context
			throw new NotImplementedException();
		}

		/// <summary>
		/// Get the number of days until a properly authenticated user needs to change their password
		/// </summary>
		/// <param name="username"></param>
		/// <returns>-1 always for windows authentication since there is no concept of password expiration</returns>
		public override int GetDaysUntilPasswordExpires(string username)
		{
			return -1;
		}
	}
}
