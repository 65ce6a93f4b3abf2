using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CloudServer;
using ValdaNex;
using Xamarin.Forms;
using Xunit;

// The tests share one server and switch process settings (data folder, API secret), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cloud.Tests
{
    /// <summary>Starts the cloud server once on a free port and points the client at it; makes devices and accounts.</summary>
    static class TestCloud
    {
        static readonly Lazy<CloudServerHost> host = new Lazy<CloudServerHost>(() =>
        {
            // UriImageSource wants Forms' platform services, which the Android host sets in the app: none of them is used here
            Device.PlatformServices = DispatchProxy.Create<Xamarin.Forms.Internals.IPlatformServices, NoPlatform>();
            var server = CloudServerHost.Start(0, null);
            Environment.SetEnvironmentVariable("DRAVEBEX_CLOUD_URL", server.Url);
            return server;
        });

        public static CloudServerHost Server => host.Value;

        /// <summary>Answers every call with an empty value: a completed task, an object of the same kind, or default.</summary>
        public class NoPlatform : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args) => Empty(method.ReturnType);

            static object Empty(Type type)
            {
                if (type == typeof(Task))
                    return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GenericTypeArguments).Invoke(null, new[] { Empty(type.GenericTypeArguments[0]) });
                if (type.IsInterface)
                    return Create(type, typeof(NoPlatform));
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }

        public static string NewEmail() => $"u{Guid.NewGuid():N}@example.com";

        public static string NewDir() => Path.Combine(Path.GetTempPath(), "cloud-tests", Guid.NewGuid().ToString("N"));

        /// <summary>A device as the app starts it: its own data folder, the cloud initialised with the device id.</summary>
        public static async Task<ValdaNex.Cloud> StartDeviceAsync(string dataDir, string deviceId)
        {
            _ = Server;
            Environment.SetEnvironmentVariable("DRAVEBEX_DATA_DIR", dataDir);
            var cloud = new ValdaNex.Cloud(new CloudCache(), new CloudTasks(), (c, email, userId) => CloudLibrary.Create(c, email, userId));
            await cloud.InitializeAsync(deviceId);
            return cloud;
        }

        /// <summary>Signs in the way the app's login does: library by email, password, Login, Sync.</summary>
        public static async Task<ICloudLibrary> SignInAsync(ValdaNex.Cloud cloud, string email, string password = "secret1")
        {
            var library = cloud.FindLibraryByName(email);
            await library.Initialization;
            library.Password = password;
            Assert.True(await library.Login());
            await library.Sync(false);
            cloud.CurrentUserIsAnonymous = false;
            return library;
        }

        /// <summary>A new account signed in on a new device.</summary>
        public static async Task<(ValdaNex.Cloud, ICloudLibrary)> NewAccountAsync(string email, string deviceId = "device-a")
        {
            var cloud = await StartDeviceAsync(NewDir(), deviceId);
            await cloud.CreateUserAsync("Ann", email, "secret1", false);
            return (cloud, await SignInAsync(cloud, email));
        }

        public static CloudEntry Home(ICloudLibrary library) => library.Index.FindEntryById("1000000000006");

        public static CloudEntry Child(ICloudLibrary library, CloudEntry folder, string name) => library.Index.FindDisplayEntryByPath(folder, name);

        /// <summary>The next upload status message with the given status.</summary>
        public static async Task<CloudEntryStatusChangedMessage> WaitForStatusAsync(CloudEntrySyncStatus status, Func<Task> action)
        {
            var received = new TaskCompletionSource<CloudEntryStatusChangedMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            var subscriber = new object();
            MessagingCenter.Subscribe<ICloudLibrary, CloudEntryStatusChangedMessage>(subscriber, "CloudEntryStatusChangedMessage", (sender, message) =>
            {
                if (message.SyncStatus == status)
                    received.TrySetResult(message);
            });
            try
            {
                await action();
                return await received.Task.WaitAsync(TimeSpan.FromSeconds(90));
            }
            finally
            {
                MessagingCenter.Unsubscribe<ICloudLibrary, CloudEntryStatusChangedMessage>(subscriber, "CloudEntryStatusChangedMessage");
            }
        }
    }
}
