using System;
using System.Collections.Generic;
using Encore.DAL.Interface;
using Encore.Utilities;
using Encore.Logger;

namespace Encore.Security
{
	/// <summary>
	/// Implementation of ISecurityAccessKeyManager.
	/// </summary>
	public class SecurityAccessKeyManager : ISecurityAccessKeyManager
	{
		#region Constructors.
		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityAccessKeyManager"/> class.
		/// </summary>
		/// <param name="securityKeyDA">The security key DA.</param>
		public SecurityAccessKeyManager(ISecurityKeyDataAccess securityKeyDA)
		{
			// Save the Security Access key data accessor
			_skda = securityKeyDA;

			// Initialize the cache purging parameters
			PurgeInterval = TimeSpan.FromHours(Config.GetInt("AccessKeyCachePurgeIntervalHours", 1));
			LastPurge = DateTime.UtcNow;
		}

		#endregion

		#region ISecurityAccessKeyManager members.

		/// <summary>
		/// Create an access key.
		/// </summary>
		/// <param name="userName">The owner of the access key to be created.</param>
		/// <param name="creationDate">GMT date of creation.</param>
		/// <param name="expirationDate">GMT expiration date.</param>
		/// <param name="keyValue">Resulting key string.</param>
		/// <returns>
		/// The identifier for the newly created access key.
		/// </returns>
		public Int64 CreateAccessKey(string userName, DateTime creationDate, DateTime expirationDate, out string keyValue)
		{
			// Check for Null or empty userName
			if (string.IsNullOrEmpty(userName))
			{
				throw new ArgumentException("The userName value was Null or string.empty.");
			}
			
			// The creation time cannot be in the future.
			if (creationDate > DateTime.UtcNow)
			{
				throw new ArgumentException("The creation date cannot be in the future.");
			}
			
			// Check the expiration date
			if (expirationDate < DateTime.UtcNow)
			{
				throw new ArgumentException("The expiration data cannot be in the past.");
			}

			// Get a new Key value.
			keyValue = GenerateKeyValue();

			// Store the key in persistant storage and get back a KeyID
			Int64 keyID = 0;
			lock ( _keyCacheLock )
			{
				keyID = _skda.StoreAccessKey(userName, keyValue, creationDate, expirationDate);

				// Store the information in cache too.
				StoreToCache(userName, creationDate, expirationDate, keyValue, keyID);
			}

			// Return the KeyID and key
			return keyID;
		}

		/// <summary>
		/// Tries to get the key value.
		/// </summary>
		/// <param name="keyID">KeyID of the access key in question.</param>
		/// <param name="keyValue">Key value auotmatically from the KeyID.</param>
		/// <returns></returns>
		public Boolean TryGetKeyValue(Int64 keyID, out String userName, out string keyValue, out DateTime creationDate, out DateTime expirationDate)
		{
			SecurityAccessKeyData skd;
			
			// Check to see if we know this key ID
			bool keyFound = false;
			lock ( _keyCacheLock )
			{
				// First look in the cache
				if (_keyCache.TryGetValue(keyID, out skd))
				{
					// Found it...
					userName = skd.UserName;
					keyValue = skd.KeyValue;
					creationDate = skd.CreationDate;
					expirationDate = skd.ExpirationDate;
					keyFound = true;
				}
				else
				{
					userName = null;
					keyValue = null;
					creationDate = DateTime.MinValue;
					expirationDate = DateTime.MinValue;
				}

				// If we didn't find it try the database
				if (!keyFound)
				{
					keyFound = _skda.TryGetKeyValue(keyID, out userName, out keyValue, out creationDate, out expirationDate);
					if ( keyFound )
					{
						// Put it in the cache for later use
						StoreToCache(userName, creationDate, expirationDate, keyValue, keyID);
					}
				}
			}

			// Return the result code
			return keyFound;
		}

		#endregion

		#region Support methods.
		/// <summary>
		/// Generate a new GUID as a key string.
		/// </summary>
		/// <returns></returns>
		private static String GenerateKeyValue()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Store the key data into the cache
		/// </summary>
		/// <param name="userName">UserName parameter.</param>
		/// <param name="keyValue">Key value to store.</param>
		/// <param name="keyID">Key ID to store.</param>
		private void StoreToCache( String userName, DateTime creationDate, DateTime expirationDate, String keyValue, Int64 keyID ) 
		{
			// Purge old junk
			TimedPurge();

			SecurityAccessKeyData skd = new SecurityAccessKeyData() { KeyID = keyID, UserName = userName, KeyValue = keyValue, CreationDate = creationDate, ExpirationDate = expirationDate };

			// Add or update in the TokenCache (no sloppy seconds)
			SecurityAccessKeyData tempSkd;
			if (_keyCache.TryGetValue(keyID, out tempSkd))
			{
				// Overwrite existing data.
				_keyCache[keyID] = skd;
			}
			else
			{
				// Add new data
				_keyCache.Add(keyID, skd);
			}
		}

		/// <summary>
		/// Once per PurgeInterval, purge all the Expired keys out of the cache.
		/// Clients that attempt to re-use the current access key will be in
		/// for a rude awakening - because the access key no longer valid for reuse.
		/// </summary>
		private void TimedPurge()
		{
			// Implement a very basic purging queue to make sure we don't leak.
			if (DateTime.UtcNow - LastPurge > PurgeInterval)
			{
				try
				{
					List<Int64> expiredKeys;
					DateTime currentTime;

					// Purge loop...
					lock (_keyCacheLock)
					{
						expiredKeys = new List<Int64>();

						// Update time after we got the lock				
						currentTime = DateTime.UtcNow;
						LastPurge = currentTime;

						foreach ( SecurityAccessKeyData skd in _keyCache.Values )
						{
							if ( skd.ExpirationDate <= currentTime )
							{
								expiredKeys.Add(skd.KeyID);
							}
						}

						// Delete them
						foreach (Int64 keyID in expiredKeys)
						{
							_keyCache.Remove(keyID);
						}
					}

				}
				catch (Exception ex)
				{
					Log.LogError("Caught Exception purging the TokenCache.", ex, this.GetType());
				}
			}
		}
		#endregion

		#region Container classes.
		/// <summary>
		/// Container for Security Access Key information
		/// </summary>
		class SecurityAccessKeyData
		{
			/// <summary>
			/// Gets or sets the key ID.
			/// </summary>
			/// <value>The key ID.</value>
			public Int64 KeyID { get; set; }

			/// <summary>
			/// Gets or sets the name of the user.
			/// </summary>
			/// <value>The name of the user.</value>
			public String UserName { get; set; }

			/// <summary>
			/// Gets or sets the key value.
			/// </summary>
			/// <value>The key value.</value>
			public String KeyValue { get; set; }

			/// <summary>
			/// Gets or sets the creation date.
			/// </summary>
			/// <value>The creation date.</value>
			public DateTime CreationDate { get; set; }

			/// <summary>
			/// Gets or sets the expiration date.
			/// </summary>
			/// <value>The expiration date.</value>
			public DateTime ExpirationDate { get; set; }
		}
		#endregion
		
		#region Private members.
		/// <summary>
		/// Data accessor for persisted security access keys.
		/// </summary>
		private ISecurityKeyDataAccess _skda;
		/// <summary>
		/// Cache of access key data, to keep down round trips to the data store.
		/// </summary>
		static Dictionary<Int64, SecurityAccessKeyData> _keyCache = new Dictionary<Int64, SecurityAccessKeyData>();
		/// <summary>
		/// Lock object for acces to the _keyCache
		/// </summary>
		static object _keyCacheLock = new object();
		/// <summary>
		/// Time last purge was performed.
		/// </summary>
		static DateTime LastPurge = DateTime.MaxValue;
		/// <summary>
		/// How often to purge : 1 hour default.
		/// </summary>
		static TimeSpan PurgeInterval = TimeSpan.MaxValue;
		#endregion
	}
}
