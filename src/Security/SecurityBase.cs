using System;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Encore.Utilities;
using Encore.Validation;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Security;
using Encore.Security.Authorization;
using Encore.DataContainers.People;
using Encore.Logger;
using Encore.DI;
using Encore.Auditor;
using System.Security;
using System.Collections.Generic;
using System.Threading;
using System.Security.Principal;

namespace Encore.Security
{
	/// <summary>
	/// Base class for all security functionality
	/// </summary>
	public abstract class SecurityBase
	{
		protected ISecurityDataAccess _isda = null;
		protected IUserDataAccess _iuda = null;
		protected IAppConfigDataAccess _iacda = null;

		/// <summary>
		/// The maximum number of failed logins allowed before locking out the account.
		/// </summary>
		private int _maxLoginFailures;

		/// <summary>
		/// True if this security mechanism uses Windows authentication
		/// </summary>
		public abstract bool IsWindowsAuthentication();

		/// <summary>
		/// Authenticates the Windows user.
		/// </summary>
		public abstract AuthenticationResult Authenticate();

		/// <summary>
		/// Validates that the user exists in our SQL database and provides the proper username and password.
		/// If true is returned the IPrincipal is associated with the thread and ready for security checks.
		/// </summary>
		/// <param name="userName">The user name.</param>
		/// <param name="hashedPassword">The SHA1 hash of the password.</param>
		/// <returns>True if the authentication was successful</returns>
		public abstract AuthenticationResult Authenticate(string userName, byte[] hashedPassword);

		/// <summary>
		/// Get the number of days until a properly authenticated user needs to change their password
		/// </summary>
		/// <param name="username"></param>
		/// <returns>Number of days untilpassword expires.  -1 if password never expires (database value is 0 => 0 means never expires)</returns>
		public abstract int GetDaysUntilPasswordExpires(string username);

		/// <summary>
		/// Initializes the Security cache.  Intended to be called at application start after DI as been loaded.
		/// </summary>
		public void Initialize()
		{
			_isda = (ISecurityDataAccess)DIContext.GetObject("SecurityDataAccess");
			_iuda = (IUserDataAccess)DIContext.GetObject("UserDataAccess");
			_iacda = (IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess");

			_maxLoginFailures = Config.GetInt("MaxLoginFailures", 5);
		}

		/// <summary>
		/// Loads the security identity based on the user name and the database security settings.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		protected EncoreIdentity LoadIdentity( string userName )
		{
			return _iuda.GetIdentity(userName);
		}
		
		/// <summary>
		/// Create a new principal
		/// </summary>
		/// <param name="identity">Resulting identity.</param>
		/// <returns>EncorePrincipal</returns>
		protected EncorePrincipal CreatePrincipal(EncoreIdentity identity)
		{
			if (!identity.IsAuthenticated) throw new SecurityException("Identity not authenticated. Cannot create principal.");
			IList<EncoreRoleType> roleTypes = _iuda.GetUserRoles(identity.Name);
			return new EncorePrincipal(identity, roleTypes);
		}

		/// <summary>
		/// Create a new  principal from a known identity
		/// </summary>
		/// <param name="identity">Known identity.</param>
		/// <param name="roles">Users roles.</param>
		/// <returns>EncorePrincipal</returns>
		protected EncorePrincipal CreatePrincipal(EncoreIdentity identity, IList<EncoreRoleType> roles)
		{
			if (!identity.IsAuthenticated) throw new SecurityException("Identity not authenticated. Cannot create principal.");			
			return new EncorePrincipal(identity, roles);
		}

		/// <summary>
		/// Log a security audit event
		/// </summary>
		/// <param name="identity">User performing the authorization.</param>
		/// <param name="userAction">The interactive or non-interactive user action performed.</param>
		protected void AuditAuthEvent(EncoreIdentity identity, UserAction userAction) 
		{
			// Audit the authorization event
			int CompId=0;
			int UserId=0;
			int OfficeId=0;
			String UserName=String.Empty;
			if(identity!=null)
			{
				CompId=identity.CompanyId;
				UserId=identity.UserId;
				UserName=identity.Name;
				OfficeId=identity.OfficeId;
			}
			AuditBL.LogAudit(
				userAction,
				CompId,
				OfficeId,
				UserId,
				(int)Operation_Authorization.None,
				UserName
				);
		}

		/// <summary>
		/// Log a security event
		/// </summary>
		/// <param name="userName">Username on the event.</param>
		/// <param name="authResult">Type of event.</param>
		/// <param name="type">Class which caused the event.</param>
		protected void LogAuthEvent(string userName, AuthenticationResult authResult, System.Type type)
		{
			string eventLog;
			switch (authResult)
			{
				case AuthenticationResult.Success:
					eventLog = userName + " successfully authenticated.";
					Log.LogInfo(eventLog, type);
					break;
				case AuthenticationResult.LockedAccount:
					eventLog = userName + " failed authentication - locked account.";
					Log.LogWarn(eventLog, type);
					break;
				case AuthenticationResult.InvalidUserNameOrPassword:
					eventLog = userName + " failed authentication - invalid username/password.";
					Log.LogWarn(eventLog, type);
					break;
				case AuthenticationResult.PasswordExpired:
					eventLog = userName + " failed authentication - password expired.";
					Log.LogWarn(eventLog, type);
					break;
				case AuthenticationResult.ActiveFlagFalse:
					eventLog = userName + " failed authentication - inactive user.";
					Log.LogWarn(eventLog, type);
					break;
				default:
					eventLog = userName + " failed authentication - unknown.";
					Log.LogWarn(eventLog, type);
					break;
			}

		}

		/// <summary>
		/// Record a successful login in the database
		/// This function assumes a succesful login
		/// </summary>
		protected void InsertSuccessfulLogin(EncoreIdentity identity)
		{
			_isda.InsertSuccessfulLogin(identity);
		}

		/// <summary>
		/// Record an unsuccessful login attempt in the database.  May block the client if more than one login attempt is attempted
		/// </summary>
		/// <returns>True if the user was blocked from additional login attempts by policy.  False if the user was not blocked</returns>
		protected bool InsertFailedLoginAttempt(EncoreIdentity identity, IList<EncoreRoleType> roles)
		{
			string username = identity.Name;
			_isda.InsertFailedLoginAttempt(username);
			// See if this user has the right to an interactive login.
			if ( IsAuthorized("InteractiveLogin", new EncorePrincipal(identity, roles)) )
			{
				// How many bad logins in the last X minutes?
				int failures = _isda.GetFailedLoginCount(username, new TimeSpan(0, 30, 0));
				if (failures >= _maxLoginFailures)
				{
					_isda.LockUserAccount( username,1 );
					AuditAuthEvent(identity, UserAction.BlockExcessiveLoginAttempts);	
					return true;
				}
			}
			return false;
		}
			
		/// <summary>
		/// Generate SHA1 hash for the password e.g. ChangePassword.aspx or Login.aspx
		/// </summary>
		/// <param name="userName">The user name.</param>
		/// <param name="password">Password</param>
		/// <returns>True if the authentication was successful</returns>
		public AuthenticationResult Authenticate(string userName, string password)
		{			
			// Strings cannot be empty.
			if((string.IsNullOrEmpty(userName))||(string.IsNullOrEmpty(password)))
				return AuthenticationResult.InvalidUserNameOrPassword;
			
			System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
			byte[] hashedPassword = sha1.ComputeHash(System.Text.Encoding.ASCII.GetBytes(password));
			
			return Authenticate(userName, hashedPassword);
		}

		/// <summary>
		/// Log off the user.
		/// </summary>
		public virtual void LogOff()
		{
			if (Thread.CurrentPrincipal != null)
			{
				// Audit the logon/off event
				#region Auditing Logout
				EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
				int CompId=identity!=null ? identity.CompanyId : 0;
				int OfficeId=identity!=null ? identity.OfficeId : 0;
				int UserId=identity!=null ? identity.UserId : 0;
				String UserName=(identity==null) ? String.Empty : identity.Name;

				AuditBL.LogAudit(
					UserAction.UserLogout,
					CompId,
					OfficeId,
					UserId,
					(int)Operation_Authorization.None,
					UserName
					);
				#endregion

				Thread.CurrentPrincipal = null;
			}
		}
		
		/// <summary>
		/// Has the user been authorized for role in the user privilege properties
		/// </summary>
		/// <param name="context">Case sensitive context string.  Typically a PartId (e.g. SomeFeatureId)</param>
		/// <returns>True if the user is allowed otherwise false.</returns>
		public virtual bool IsAuthorized(string context)
		{
			string expr = _isda.GetRuleExpression(context);

			// no rule associated with context means by definition the user is not authorized
			if (string.IsNullOrEmpty(expr))
				return false;
			else
			{
				Parser parser = new Parser();
				BooleanExpression be = parser.Parse(expr);
				bool result = be.Evaluate(CurrentPrincipal);
				return result;		
			}
		}
		
		/// <summary>
		/// Determines of the specific user is authorized to a particular feature.
		/// </summary>
		/// <param name="context">The feature part guid.</param>
		/// <param name="princialUser">The user to check on</param>
		/// <returns>If the user is authorized for that feature.</returns>
		public virtual bool IsAuthorized(string context, EncorePrincipal princialUser)
		{
			string expr = _isda.GetRuleExpression(context);

			// no rule associated with context means by definition the user is not authorized
			if (string.IsNullOrEmpty(expr))
				return false;
			else
			{
				Parser parser = new Parser();
				BooleanExpression be = parser.Parse(expr);
				bool result = be.Evaluate(princialUser);
				return result;		
			}
		}
		
		/// <summary>
		/// Add a service identifier to an existing authentication token
		/// </summary>
		/// <param name="authToken">Authenitcation token.</param>
		/// <param name="eaIdent">EncoreIdentity associated with authToken.  
		/// This parameter makes it possible to determine user information (e.g. UserName, OfficeId, etc)</param>
		/// <param name="serviceId">Numeric constant assigned to the service.</param>
		/// <param name="lockToken">Specifies token can only be valid for a service with the same name as serviceId</param>
		/// <returns>True if the service was successfully added to the authentication event</returns>
		public bool AddServiceToAuthToken(string authToken, EncoreIdentity eaIdent, int serviceId, bool lockToken)
		{
			throw new NotImplementedException("SecurityBase.AddServiceToAuthToken() not implemented.");
		}

		/// <summary>
		/// Creates a unique persisitent authentication token.
		/// </summary>
		/// <param name="term">Term.</param>
		/// <param name="eaIdent">Ident.</param>
		/// <param name="machID">Mach ID.</param>
		/// <returns>True if the token was successfully created</returns>
		public bool CreateServicePersistentAuthToken(TokenLifeTimeType term, EncoreIdentity eaIdent, byte[] machID, int serviceId)
		{
			throw new NotImplementedException("SecurityBase.CreateServicePersistentAuthToken() not implemented.");
		}

		/// <summary>
		/// Create a service based, unique term-authentication token
		/// </summary>
		/// <param name="term">Term in which the token will be valid (e.g. in which the user will be logged in)</param>
		/// <param name="identity">Identity which is going to be term-authenticated</param>
		/// <param name="webServiceId">Web service ID for which the token should be valid</param>
		/// <returns>Security token which can be used to authenticate the user across several Encore sites during the specified term.</returns>
		public IssuedAuthenticationToken CreateServiceTermAuthToken(TokenLifeTimeType term, EncoreIdentity identity, int webServiceId)
		{
			throw new NotImplementedException("SecurityBase.CreateServiceTermAuthToken() not implemented.");
		}

		/// <summary>
		/// Change the password for username
		/// </summary>
		/// <param name="username"></param>
		/// <param name="oldPassword"></param>
		/// <param name="newPassword"></param>
		/// <param name="newPasswordConfirm"></param>
		/// <param name="enhancedPassword"></param>
		/// <returns></returns>
		public ValidationResults ChangePassword(string username, string oldPassword, string newPassword, string newPasswordConfirm, bool enhancedPassword)
		{
			ArgumentValidation.CheckForEmptyString(username, "username");

			// check the old and new password formatting and the new password and its confirmation
			ValidationResults vrs = IsPasswordChangeValid(oldPassword, newPassword, newPasswordConfirm, enhancedPassword, username);

			// validate the username/oldpassword combination
			AuthenticationResult authResult = Authenticate(username, ComputeHash(oldPassword));

			switch (authResult)
			{
				case AuthenticationResult.Success: // will be successful if password is not past max age
				case AuthenticationResult.PasswordExpired: // will be passworeexpired if password is past max age
					break;
				default:
					// we know now it's an invalid old password or an active flag issue
					vrs.AddResult(new ValidationResult("errInvalidOldPassword", username, "errInvalidOldPassword", null, null));
					break;
			}

			// try to change password if validation results good
			if (vrs.IsValid)
			{
				// make sure the new password we got doesn't exist in the history table
				if ((authResult == AuthenticationResult.Success) || (authResult == AuthenticationResult.PasswordExpired))
				{
					if (IsPasswordInHistory(username, newPassword))
						vrs.AddResult(new ValidationResult("errPasswordExistsInHistory", username, "errPasswordExistsInHistory", null, null));
					else
						_isda.ChangePassword(username, newPassword);
				}
			}

			return vrs;
		}

		private ValidationResults IsPasswordChangeValid(string oldPassword, string newPassword, string newPasswordConfirm, bool enhancedPasswordEnabled, string userName)
		{
			ValidationResults vrs = new ValidationResults();

			if (enhancedPasswordEnabled)
			{
				EnhancedPasswordFormatValidator val = new EnhancedPasswordFormatValidator();
				val.Validate(newPassword, vrs);
				if (newPassword.ToLower().Contains(userName.ToLower()))
				{
					vrs.AddResult(new ValidationResult("ExceptionPasswordContainsUserName", newPassword, "ExceptionPasswordContainsUserName", null, null));
				} 
			}
			else
			{
				PasswordFormatValidator pfv = new PasswordFormatValidator();
				pfv.MessageTemplate = "newPwdRqd";
				pfv.Validate(newPassword, vrs);
				pfv.MessageTemplate = "confirmPwdRqd";
				pfv.Validate(newPasswordConfirm, vrs);

			}

			if (newPassword != newPasswordConfirm)
			{
				vrs.AddResult(new ValidationResult("confirmMustMatch", newPasswordConfirm, null, null, null));
			}

			return vrs;
		}

		private bool IsPasswordInHistory(string username, string password)
		{
			ArgumentValidation.CheckForEmptyString(username, "username");
			ArgumentValidation.CheckForEmptyString(password, "password");

			byte[] hashedPassword = ComputeHash(password);
            return _iuda.IsPasswordInHistory(username, hashedPassword);
		}

		private byte[] ComputeHash(string textToHash)
		{
			return System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes(textToHash));
		}

        #region Properties
		public EncorePrincipal CurrentPrincipal
		{
			get
			{
				return Thread.CurrentPrincipal as EncorePrincipal;
			}
		}

		public EncoreIdentity CurrentIdentity
		{
			get
			{
				if (CurrentPrincipal == null)
				{
					// Windows Identity
					WindowsIdentity wi = WindowsIdentity.GetCurrent();
					return new EncoreIdentity(wi.Name);
				}
				else
				{
					EncorePrincipal p = CurrentPrincipal;
					return p.EncoreIdentity;
				}
			}
		}

		public int CurrentUserCompanyID
		{
			get
			{
				if (this.CurrentIdentity == null)
					return 0;
				else
					return this.CurrentIdentity.CompanyId;
			}
		}
        #endregion

        #region Account Locking
		/// <summary>
		/// Locks the user account.
		/// </summary>
		/// <param name="username">The username.</param>
		public void LockUserAccount(string username)
		{
			ArgumentValidation.CheckForEmptyString(username, "username");
			_isda.LockUserAccount(username,1);
		}

		public void UnlockUserAccount(string username)
		{
			ArgumentValidation.CheckForEmptyString(username, "username");
			_isda.LockUserAccount(username,0);
		}
		/// <summary>
		/// Determines whether user account is locked.
		/// </summary>
		/// <param name="username">The username.</param>
		/// <returns></returns>
		public bool IsUserAccountLocked(string username)
		{
			ArgumentValidation.CheckForEmptyString(username, "username");	
			return _isda.IsLockedOut(username);
		}

		public bool IsUserAccountInactive(string username)
		{
			ArgumentValidation.CheckForEmptyString(username, "username");
			UserPersonProfile profile = _iuda.GetProfile(username);
			return (profile.Status == UserStatus.Inactive);
		}
        #endregion
	}//end-class
}//end-namespace
