// Stand-in for the Android device's settings (part of the host example): the app, its data folder, the user's permission answers, location, screen lock, API level and environment values for the simulated devices.
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidHost
{
    /// <summary>
    /// What the host is told on its command line:
    /// <c>APP [--data DIR] [--deny-permissions] [--gps-off] [--unsecured] [--sdk N] [--log] [NAME=VALUE ...]</c>.
    /// NAME=VALUE pairs become environment values of the app (the device stand-ins read theirs from there).
    /// </summary>
    public class HostOptions
    {
        /// <summary>The app: a known name (pelbedor, cockpit) or the path of the assembly holding the launcher activity.</summary>
        public string App { get; set; }

        /// <summary>The app's data folder: its HOME, so Environment.SpecialFolder paths lie there.</summary>
        public string DataFolder { get; set; }

        public bool GrantPermissions { get; set; } = true;

        public bool LocationEnabled { get; set; } = true;

        public bool DeviceSecure { get; set; } = true;

        public int? SdkInt { get; set; }

        /// <summary>Whether Android's log is written (to the standard error stream).</summary>
        public bool Log { get; set; }

        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        /// <summary>Reads the command line; throws <see cref="ArgumentException"/> on an unknown option.</summary>
        public static HostOptions Parse(string[] args)
        {
            var options = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                switch (arg)
                {
                    case "--data": options.DataFolder = args[++i]; break;
                    case "--deny-permissions": options.GrantPermissions = false; break;
                    case "--gps-off": options.LocationEnabled = false; break;
                    case "--unsecured": options.DeviceSecure = false; break;
                    case "--sdk": options.SdkInt = int.Parse(args[++i]); break;
                    case "--log": options.Log = true; break;
                    default:
                        if (arg.StartsWith("--"))
                        {
                            throw new ArgumentException("unknown option " + arg);
                        }
                        if (arg.Contains("="))
                        {
                            options.Environment[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
                        }
                        else
                        {
                            options.App = arg;
                        }
                        break;
                }
            }
            options.DataFolder ??= Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".androidhost", Path.GetFileNameWithoutExtension(options.App ?? "app"));
            return options;
        }
    }
}
