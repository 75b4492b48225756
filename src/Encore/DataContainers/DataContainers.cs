namespace Encore.DataContainers
{
	/// <summary>
	/// The sign-in mechanism of the system.
	/// </summary>
	public enum AuthenticationType
	{
		Application,
		ApplicationBasic,
		ApplicationForms
	}

	/// <summary>
	/// The user actions that are audited.
	/// </summary>
	public enum UserAction
	{
		LoginWithAppCredentials,
		LoginFailPswdExpired,
		BlockExcessiveLoginAttempts,
		UserLogout
	}

	/// <summary>
	/// The authorization operations that are audited.
	/// </summary>
	public enum Operation_Authorization
	{
		None
	}

	/// <summary>
	/// ISO 3166 two-letter country codes.
	/// </summary>
	public enum Country
	{
		US,
		CA,
		GB,
		DE,
		FR
	}
}
