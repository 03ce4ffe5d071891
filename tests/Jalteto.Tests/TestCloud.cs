using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using CloudAPI_Task;
using CloudServer;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// The stand-in cloud server on a free port of 127.0.0.1, started once for the run, with the
    /// app pointed at it; and the helpers that call the app on its UI thread, as the pages do.
    /// </summary>
    internal static class TestCloud
    {
        public const string Login = "alice@mail.example";
        public const string Password = "secret";
        public const long KeepAlive = 2;

        private static readonly Lazy<CloudApiServer> server = new Lazy<CloudApiServer>(() =>
        {
            CloudApiServer started = new CloudApiServer(new Dictionary<string, string>() { { Login, Password }, { "bob@mail.example", "other" } }, KeepAlive).Start(0);
            Environment.SetEnvironmentVariable("CLOUD_API_URL", started.Url);
            Run(() => CloudAPI.CreateInstance().regAllClientTask());
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => started.Dispose();
            return started;
        });

        public static CloudApiServer Server
        {
            get { return server.Value; }
        }

        public static Drive Drive
        {
            get { return Server.DriveOf(Login); }
        }

        /// <summary>
        /// A listener on a free port of 127.0.0.1 that takes connections and answers nothing;
        /// stopped, its address refuses them.
        /// </summary>
        public static TcpListener Silent()
        {
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            return silent;
        }

        public static string UrlOf(TcpListener listener)
        {
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void Run(Action action)
        {
            Call<bool>(reply =>
            {
                action();
                reply(true);
            });
        }

        /// <summary>
        /// Starts a call on the UI thread and waits until it hands its reply on.
        /// </summary>
        public static T Call<T>(Action<Action<T>> start, int timeoutMilliseconds = 15000)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    start(done.SetResult);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            Assert.True(done.Task.Wait(timeoutMilliseconds), "no reply in time");
            return done.Task.Result;
        }

        /// <summary>
        /// Signs in through the library, as UserManager does, and fails the test when refused.
        /// </summary>
        public static void SignIn()
        {
            _ = Server;
            (bool result, Exception error) = Call<(bool, Exception)>(reply =>
            {
                CATaskUserLogin task = (CATaskUserLogin)CloudAPI.CreateInstance().userLogin(Login, Password);
                task.OnLoginSuccess += (result, error) => reply((result, error));
            });
            Assert.Null(error);
            Assert.True(result);
        }
    }
}
