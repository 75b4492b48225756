/*
 * The tests check SecurityAccessKeyManager and ScopedPrincipal against an InMemoryDataAccess
 * store. They expect a key created through the manager to come back with the same user, value and
 * dates. They expect creation to throw on an empty user name, a future creation date or an expiry
 * before creation. They also expect a scope to restore the previous thread principal and to refuse
 * disposal from another thread.
 */
using System;
using System.Security.Principal;
using System.Threading;
using Encore.DAL;
using Encore.DataContainers;
using Xunit;

namespace Encore.Security.Tests
{
	public class AccessTests
	{
		[Fact]
		public void CreatedAccessKeyIsFound()
		{
			// Key ids come from a counter that is static and so shared by every store, so the test
			// reads the id back instead of assuming one.
			SecurityAccessKeyManager manager = new SecurityAccessKeyManager(new InMemoryDataAccess(AuthenticationType.ApplicationForms));
			DateTime created = DateTime.UtcNow.AddMinutes(-1), expires = DateTime.UtcNow.AddHours(1);
			string keyValue, userName, foundValue;
			DateTime foundCreated, foundExpires;
			long keyID = manager.CreateAccessKey("ann", created, expires, out keyValue);
			Assert.True(manager.TryGetKeyValue(keyID, out userName, out foundValue, out foundCreated, out foundExpires));
			// The arrays are compared element by element, so both dates must come back exactly
			// equal.
			Assert.Equal(new object[] { "ann", keyValue, created, expires }, new object[] { userName, foundValue, foundCreated, foundExpires });
		}

		[Fact]
		public void AccessKeyRulesAndTheDataStore()
		{
			InMemoryDataAccess data = new InMemoryDataAccess(AuthenticationType.ApplicationForms);
			SecurityAccessKeyManager manager = new SecurityAccessKeyManager(data);
			string keyValue, userName;
			DateTime created, expires;
			Assert.Throws<ArgumentException>(() => manager.CreateAccessKey("", DateTime.UtcNow, DateTime.UtcNow.AddHours(1), out keyValue));
			Assert.Throws<ArgumentException>(() => manager.CreateAccessKey("ann", DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddHours(2), out keyValue));
			Assert.Throws<ArgumentException>(() => manager.CreateAccessKey("ann", DateTime.UtcNow, DateTime.UtcNow.AddHours(-1), out keyValue));
			// The key is written straight to the store, so the manager must also find keys it did
			// not create.
			long keyID = data.StoreAccessKey("bob", "stored", DateTime.UtcNow, DateTime.UtcNow.AddHours(1));
			Assert.True(manager.TryGetKeyValue(keyID, out userName, out keyValue, out created, out expires));
			Assert.Equal("bob", userName);
			Assert.False(manager.TryGetKeyValue(keyID + 1, out userName, out keyValue, out created, out expires));
		}

		[Fact]
		public void ScopedPrincipalRestoresThePreviousOne()
		{
			IPrincipal previous = new GenericPrincipal(new GenericIdentity("before"), new string[0]);
			// Setting a known principal first lets Assert.Same check that the same object is
			// restored.
			Thread.CurrentPrincipal = previous;
			using (new ScopedPrincipal(new GenericPrincipal(new GenericIdentity("inside"), new string[0])))
				Assert.Equal("inside", Thread.CurrentPrincipal.Identity.Name);
			Assert.Same(previous, Thread.CurrentPrincipal);
		}

		[Fact]
		public void ScopedPrincipalDisposedOnAnotherThreadThrows()
		{
			ScopedPrincipal scope = new ScopedPrincipal(null);
			Exception thrown = null;
			// The exception is caught and kept, because one left unhandled on that thread would
			// never reach the assertion below.
			Thread other = new Thread(() => { try { scope.Dispose(); } catch (Exception ex) { thrown = ex; } });
			other.Start();
			other.Join();
			Assert.IsType<InvalidOperationException>(thrown);
			// The scope is ended on the thread that created it.
			scope.Dispose();
		}
	}
}
