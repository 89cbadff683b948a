// Stand-in for the Android device that runs an app (the host example): `dotnet run --project stubs/AndroidHost -- pelbedor` starts PELBEDOR's launcher activity and reads commands from the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AndroidHost
{
    public static class Program
    {
        /// <summary>The apps by name: the assembly holding each one's launcher activity.</summary>
        private static readonly Dictionary<string, string> Apps = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pelbedor"] = "PELBEDOR.Droid",
            ["cockpit"] = "Cockpit.Droid"
        };

        public static int Main(string[] args)
        {
            HostOptions options;
            Assembly app;
            try
            {
                options = HostOptions.Parse(args);
                if (options.App == null)
                {
                    throw new ArgumentException("usage: AndroidHost pelbedor|cockpit|PATH.dll [--data DIR] [--deny-permissions] [--gps-off] [--unsecured] [--sdk N] [--log] [NAME=VALUE ...]");
                }
                app = File.Exists(options.App) ? Assembly.LoadFrom(Path.GetFullPath(options.App))
                    : Apps.TryGetValue(options.App, out var name) ? Assembly.Load(name)
                    : throw new ArgumentException("unknown app " + options.App);
            }
            catch (Exception e) when (e is ArgumentException || e is FileNotFoundException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            Host.Configure(options);
            // As Android does, an exception that escapes on the main thread closes the app and ends its process.
            Android.Host.AndroidSystem.StartMainThread();
            Android.OS.Looper.MainLooper.UncaughtException += e =>
            {
                Console.WriteLine(e);
                Console.WriteLine("(the app has closed)");
                Environment.Exit(1);
            };
            var host = new Host();
            host.Start(app);
            host.Run(Console.In, Console.Out);
            // The app's process ends with the app, its foreground threads (a Bluetooth connect thread) too.
            Environment.Exit(0);
            return 0;
        }
    }
}
