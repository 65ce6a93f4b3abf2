/*
 * Checks how the cloud library reports failures: a wrong API secret, an unreachable server,
 * offline mode, and a sync base the server no longer recognises. WithSettingAsync sets an
 * environment variable only while an action runs and puts the old value back in finally, even when
 * an assert inside throws. The tests depend on the library reading these variables at each call,
 * since the account is made before the setting changes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ValdaNex;
using Xunit;
using static Cloud.Tests.TestCloud;

namespace Cloud.Tests
{
    public class ErrorTests
    {
        static async Task WithSettingAsync(string name, string value, Func<Task> action)
        {
            // If the variable was unset, old is null, and setting null afterwards removes the
            // variable again.
            var old = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
            try
            {
                await action();
            }
            finally
            {
                Environment.SetEnvironmentVariable(name, old);
            }
        }

        [Fact]
        public async Task WrongApiSecret_SignInIsAServerError_SyncAnHttpError()
        {
            var (_, a) = await NewAccountAsync(NewEmail());

            await WithSettingAsync("DRAVEBEX_CLOUD_SECRET", "not-the-shared-secret", async () =>
            {
                var login = await Assert.ThrowsAsync<CloudLibraryException>(() => a.Login());
                Assert.Equal(CloudLibraryException.ErrorCause.ServerError, login.Cause);
                // The same 401 answer surfaces differently: Login reports ServerError with the
                // code, while Sync reports HttpError and keeps the exception as LastSyncException.
                Assert.Equal("401", login.Code);
                var sync = await Assert.ThrowsAsync<CloudLibraryException>(() => a.Sync(true));
                Assert.Equal(CloudLibraryException.ErrorCause.HttpError, sync.Cause);
                Assert.Same(sync, a.LastSyncException);
            });
        }

        [Fact]
        public async Task NoServer_IsAConnectionFailure_OfflineModeSendsNothing()
        {
            var email = NewEmail();
            var (cloud, a) = await NewAccountAsync(email);
            // Binding to port 0 gets a free port; stopping the listener leaves nothing on it, so
            // connecting there fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            await WithSettingAsync("DRAVEBEX_CLOUD_URL", $"http://127.0.0.1:{closedPort}", async () =>
            {
                var failure = await Assert.ThrowsAsync<CloudLibraryException>(() => a.Login());
                Assert.Equal(CloudLibraryException.ErrorCause.ConnectionFailure, failure.Cause);
            });
            // In offline mode requests are refused with the Offline cause, while SafeSync and
            // ClearCacheAndFlushAsync are expected to finish without throwing.
            cloud.OfflineMode = true;
            var offline = await Assert.ThrowsAsync<CloudLibraryException>(() => cloud.SendForgotPasswordEmailAsync(email));
            Assert.Equal(CloudLibraryException.ErrorCause.Offline, offline.Cause);
            await a.SafeSync(true);
            await a.ClearCacheAndFlushAsync();
        }

        [Fact]
        public async Task UnknownSyncBase_IsMendedByOneFlushAndRetry()
        {
            var email = NewEmail();
            var (_, a) = await NewAccountAsync(email, "same-device");
            a.CreateFolder(Home(a), "Before");
            await a.Sync(true);
            // a second install with the same device id syncs: the server's base for that device moves on
            var again = await SignInAsync(await StartDeviceAsync(NewDir(), "same-device"), email);
            again.CreateFolder(Home(again), "After reinstall");
            await again.Sync(true);

            // The first install is expected to recover within this single call, with no error left
            // and the other install's folder and index hash taken over.
            await a.Sync(false);

            Assert.Null(a.LastSyncException);
            Assert.NotNull(Child(a, Home(a), "After reinstall"));
            Assert.Equal(again.Index.Hash, a.Index.Hash);
        }
    }
}
