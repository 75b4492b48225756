using System;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.Utilities;
using Encore.Logger;
using Encore.DI;
using Encore.Auditor;
using System.Threading;
using System.Security.Principal;

namespace Encore.Security
{
	/// <summary>
	/// Implementation of ID/PW security mechanism
	/// </summary>
	public class BasicSecurity : SecurityBase
	{
		/// <summary>
		/// True if this security mechanism uses Windows authentication
		/// </summary>
		public override bool IsWindowsAuthentication()
		{
			return true;
		}

		/// <summary>
		/// Authenticates the Windows user and creates the WinPrincipal
		/// </summary>
		public override AuthenticationResult Authenticate()
		{
			//Audit the id of the logged in user.
			string userId = WindowsIdentity.GetCurrent().Name;

			try
			{
				IUserDataAccess uda = (IUserDataAccess) DIContext.GetObject("UserDataAccess");

				UserPersonProfile upp = uda.GetProfile(userId);

				if (upp != null)
				{
					// Locked account ?
					if (upp.Locked.Equals(true))
					{
						this.LogAuthEvent(userId, AuthenticationResult.LockedAccount, this.GetType());
						return AuthenticationResult.LockedAccount;
					}
					else if( upp.Status == UserStatus.Inactive )
					{
						LogAuthEvent( userId, AuthenticationResult.ActiveFlagFalse, this.GetType());
						return AuthenticationResult.ActiveFlagFalse;
				   }
					else
					{
						// Create the EncoreIdentity
						EncoreIdentity identity = new EncoreIdentity(upp.Username);

						identity.UserId = upp.WhoAmI.Id;
						identity.PersonGuid = upp.WhoAmI.GUID;
						identity.CompanyId = upp.WhoAmI.PersonsOffice.ParentCompany.Id;
						identity.CompanyType = upp.WhoAmI.PersonsOffice.ParentCompany.Type;
						identity.OfficeId = upp.WhoAmI.PersonsOffice.Id;
						identity.OfficeType = upp.WhoAmI.PersonsOffice.Type;
						identity.OfficeCountry = upp.WhoAmI.PersonsOffice.Address.Country.EnumTypeTo<Country>();
						identity.PatientAccessFilter = upp.PatientAccessFilter;

						identity.MarkAuthenticated("Basic");

						// Create the EncorePrincipal
						Thread.CurrentPrincipal = this.CreatePrincipal(identity);

						// Log Successful Login 
						this.LogAuthEvent(userId, AuthenticationResult.Success, this.GetType());

						return AuthenticationResult.Success;
					}
				}
				//else bad login
				this.LogAuthEvent(userId, AuthenticationResult.InvalidUserNameOrPassword, this.GetType());
				return AuthenticationResult.InvalidUserNameOrPassword;
			}
			catch (Exception ex)
			{
				throw new System.Security.SecurityException("Authenticate failed for Windows user " + userId, ex);
			}
		}
		
		/// <summary>
		/// Authenticates the specified user name.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="hashedPassword">The hashed password.</param>
		/// <returns></returns>
		public override AuthenticationResult Authenticate(string userName, byte[] hashedPassword)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Log the current user off
		/// </summary>
		public override void LogOff()
		{
			Thread.CurrentPrincipal = null;
		}

		/// <summary>
		/// Get the number of days until a properly authenticated user needs to change their password
		/// </summary>
		/// <param name="username"></param>
		/// <returns>-1 always for basic authentication since there is no concept of password expiration</returns>
		public override int GetDaysUntilPasswordExpires(string username)
		{
			return -1;
		}
		
		/// <summary>
		/// Is the current user authorized for the given context?
		/// </summary>
		/// <param name="context">Authorization context</param>
		/// <returns></returns>
		public override bool IsAuthorized(string context)
		{
			// Basic Security is only used for the services auth tokens - where the user is always authorized if the token is valid.
			return true;
		}

		/// <summary>
		/// See IsAuthorized(string)
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="princialUser">The user to check on.</param>
		/// <returns>True</returns>
		public override bool IsAuthorized(string context, EncorePrincipal princialUser)
		{
			// Basic Security is only used for the services auth tokens - where the user is always authorized if the token is valid.
			return true;
		}
	}

}
