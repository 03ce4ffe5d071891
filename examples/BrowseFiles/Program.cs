/*
 * Does the phone's part for the app, and no more: starts the UI thread and App, registers the API
 * tasks as MainPage's constructor does, signs in as the sign-in page does, and lists the files
 * root as the file browser does, printing each entry. The server address comes from CLOUD_API_URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using CloudAPI_Task;
using Jalteto;

namespace BrowseFiles
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: BrowseFiles <loginName> <password>");
                return 2;
            }
            return Run(args[0], args[1], Console.Out);
        }

        public static int Run(string loginName, string password, TextWriter output)
        {
            // The app's resources lie beside the program, as they lie in the phone's package.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            new App();
            TaskCompletionSource<int> exitCode = new TaskCompletionSource<int>();
            // The first use of the dispatcher starts the UI thread; everything below runs on it.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                CloudAPI.CreateInstance().regAllClientTask();
                CATaskUserLogin task = (CATaskUserLogin)UserManager.CreateInstance().userLogin(loginName, password);
                task.OnLoginSuccess += (result, error) =>
                {
                    if (!result)
                    {
                        output.WriteLine("Sign-in failed: " + error.Message);
                        exitCode.SetResult(1);
                        return;
                    }
                    UserManager.CreateInstance().saveLoginName(loginName);
                    UserManager.CreateInstance().savePassword(password);
                    FileSystemManager.CreateInstance().OnFolderDidChangeNotification = (folderId, systemFolderId, fileList) =>
                    {
                        output.WriteLine("Files root ({0}):", folderId);
                        foreach (CARespFile file in fileList ?? new List<CARespFile>())
                        {
                            output.WriteLine("  {0} {1}", file.isFile ? "file  " : "folder", file.fileName);
                        }
                        exitCode.SetResult(0);
                    };
                    FileSystemManager.CreateInstance().loadFolder((long)SystemFolderId.SystemFolderId_Files, SystemFolderId.SystemFolderId_Files, false);
                };
            });
            if (!exitCode.Task.Wait(TimeSpan.FromSeconds(30)))
            {
                output.WriteLine("The server did not answer.");
                return 1;
            }
            return exitCode.Task.Result;
        }
    }
}
