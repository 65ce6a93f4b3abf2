/*
 * Exercises the cloud account lifecycle against the test server from TestCloud: creating an
 * account, signing in, signing in again after a restart, resetting a password, signing out and
 * removing the stored library. Each test makes a new address with NewEmail, so tests never share
 * an account. Starting a device a second time on the same directory stands for an app restart that
 * reads back what the first start stored. Account errors come back as CloudLibraryException with a
 * Cause, and a refused sync comes back as CloudLibrarySyncException with a Cause and a numeric
 * Code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValdaNex;
using Xunit;
using static Cloud.Tests.TestCloud;

namespace Cloud.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task CreateAccount_MakesTheRememberedLibrary_AndRefusesTakenOrInvalidAddresses()
        {
            var email = NewEmail();
            var dir = NewDir();
            // The directory holds what the device stores; the same directory is reused below to
            // stand for a restart.
            var cloud = await StartDeviceAsync(dir, "device-a");

            var library = await cloud.CreateUserAsync("Ann", email, "secret1", false);

            // Creating an account also makes its library the most recently used one.
            Assert.Same(library, cloud.MostRecentlyUsedLibrary);
            Assert.Contains(email, cloud.GetLibraries());
            var restarted = await StartDeviceAsync(dir, "device-a");
            // The restarted device reads the password back from what the first start stored in the
            // directory.
            Assert.Equal("secret1", restarted.MostRecentlyUsedLibrary.Password);
            // An address that is already registered is refused even with a different name and
            // password.
            var taken = await Assert.ThrowsAsync<CloudLibraryException>(() => cloud.CreateUserAsync("Bob", email, "other", true));
            Assert.Equal(CloudLibraryException.ErrorCause.AlreadyRegistered, taken.Cause);
            var invalid = await Assert.ThrowsAsync<CloudLibraryException>(() => cloud.CreateUserAsync("Bob", "not-an-address", "other", true));
            Assert.Equal(CloudLibraryException.ErrorCause.InvalidEmailAddress, invalid.Cause);
        }

        [Fact]
        public async Task SignIn_WithGoodPasswordSyncsTheLibrary_BadPasswordIsRefused()
        {
            var email = NewEmail();
            await NewAccountAsync(email);
            var cloud = await StartDeviceAsync(NewDir(), "device-b");
            var library = cloud.FindLibraryByName(email);
            // A library found by name has to finish Initialization before Login is called.
            await library.Initialization;

            library.Password = "wrong";
            // A wrong password makes Login return false rather than throw.
            Assert.False(await library.Login());
            Assert.False(library.IsUserLoggedIn);

            library = await SignInAsync(cloud, email);
            Assert.True(library.IsUserLoggedIn);
            Assert.Same(library, cloud.CurrentLibrary);
            Assert.Same(library, cloud.MostRecentlyUsedLibrary);
            Assert.NotNull(Home(library));
            Assert.NotNull(library.Index.FindEntryById("1000000000005"));
            Assert.Null(library.LastSyncException);
        }

        [Fact]
        public async Task AutoSignIn_AfterRestart_UsesTheStoredPasswordAndIndex()
        {
            var email = NewEmail();
            var dir = NewDir();
            var cloud = await StartDeviceAsync(dir, "device-a");
            await cloud.CreateUserAsync("Ann", email, "secret1", false);
            var library = await SignInAsync(cloud, email);
            // Changing the index after sign-in lets the restart below show that the change was
            // stored.
            library.CreateFolder(Home(library), "Kept");
            await library.Sync(true);

            var restarted = await StartDeviceAsync(dir, "device-a");
            var again = restarted.MostRecentlyUsedLibrary;

            Assert.Equal(email, again.Email);
            // The folder is found before any login or sync, so it comes from the index stored in
            // the directory.
            Assert.NotNull(Child(again, Home(again), "Kept"));
            Assert.True(await again.Login());
            await again.Sync(false);
            // Equal hashes show that after syncing, the restarted device holds the same index as
            // the device that made the change.
            Assert.Equal(library.Index.Hash, again.Index.Hash);
        }

        [Fact]
        public async Task PasswordReset_SendsAMail_UnknownOrInvalidAddressRefused()
        {
            var email = NewEmail();
            var (cloud, _) = await NewAccountAsync(email);

            await cloud.SendForgotPasswordEmailAsync(email);

            // Outbox keeps each sent mail as text that starts with its "To: " line.
            Assert.Contains(Server.Service.Outbox, mail => mail.StartsWith("To: " + email));
            var unknown = await Assert.ThrowsAsync<CloudLibraryException>(() => cloud.SendForgotPasswordEmailAsync(NewEmail()));
            Assert.Equal(CloudLibraryException.ErrorCause.AccountNotFound, unknown.Cause);
            var invalid = await Assert.ThrowsAsync<CloudLibraryException>(() => cloud.SendForgotPasswordEmailAsync("nobody"));
            Assert.Equal(CloudLibraryException.ErrorCause.InvalidEmailAddress, invalid.Cause);
        }

        [Fact]
        public async Task SignOut_EndsTheDeviceSession_SoAnotherDeviceMaySync()
        {
            var email = NewEmail();
            var (first, firstLibrary) = await NewAccountAsync(email, "device-1");
            // Device-1 plus devices 2 through MaxActiveDevices fill every allowed active slot for
            // this account.
            for (int i = 2; i <= Server.Service.MaxActiveDevices; i++)
                await SignInAsync(await StartDeviceAsync(NewDir(), "device-" + i), email);
            var extra = await StartDeviceAsync(NewDir(), "device-extra");
            var extraLibrary = extra.FindLibraryByName(email);
            await extraLibrary.Initialization;
            extraLibrary.Password = "secret1";
            // Login still succeeds at the limit; only the sync is refused.
            Assert.True(await extraLibrary.Login());

            var tooMany = await Assert.ThrowsAsync<CloudLibrarySyncException>(() => extraLibrary.Sync(false));
            Assert.Equal(CloudLibrarySyncException.SyncErrorCause.TooManyActiveDevices, tooMany.Cause);
            Assert.Equal(550u, tooMany.Code);

            // Logging out ends device-1's session and frees the slot the extra device needs.
            await firstLibrary.Logout();

            Assert.False(firstLibrary.IsUserLoggedIn);
            Assert.False(firstLibrary.IsAutoLoggedIn);
            await extraLibrary.Sync(false);
            Assert.Null(extraLibrary.LastSyncException);
            Assert.NotNull(Home(extraLibrary));
        }

        [Fact]
        public async Task RemoveAccount_DropsTheStoredLibrary()
        {
            var email = NewEmail();
            var (cloud, _) = await NewAccountAsync(email);

            // RemoveLibraryAsync returns true when it removes a stored library and false when
            // there is none left to remove.
            Assert.True(await cloud.RemoveLibraryAsync(email));

            Assert.DoesNotContain(email, cloud.GetLibraries());
            Assert.Null(cloud.MostRecentlyUsedLibrary);
            Assert.False(await cloud.RemoveLibraryAsync(email));
        }
    }
}
