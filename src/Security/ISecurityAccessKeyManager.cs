using System;

namespace Encore.Security
{
	/// <summary>
	/// Creates and finds access keys.
	/// </summary>
	public interface ISecurityAccessKeyManager
	{
		/// <summary>
		/// Create an access key.
		/// </summary>
		Int64 CreateAccessKey(string userName, DateTime creationDate, DateTime expirationDate, out string keyValue);

		/// <summary>
		/// Tries to get the key value.
		/// </summary>
		Boolean TryGetKeyValue(Int64 keyID, out String userName, out string keyValue, out DateTime creationDate, out DateTime expirationDate);
	}
}
