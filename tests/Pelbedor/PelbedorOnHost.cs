using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Host;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Environment = System.Environment;

namespace Tests.Pelbedor
{
    /// <summary>
    /// PELBEDOR started from its launcher on the host, with its own data folder, driven by typed
    /// commands; disposing it leaves the process as it was for the next start.
    /// </summary>
    public class PelbedorOnHost : IDisposable
    {
        private readonly string home = Environment.GetEnvironmentVariable("HOME");
        private readonly string data = Path.Combine(Path.GetTempPath(), "pelbedor-" + Guid.NewGuid().ToString("N"));
        private readonly AndroidHost.Host host = new AndroidHost.Host();
        private readonly MELTAZA.LANLEBEX.Core.IDependencyRegistrationContainer container = MELTAZA.LANLEBEX.Core.DIProvider.Container;

        public PelbedorOnHost()
        {
            SimpleIoc.Default.Reset();
            typeof(PELBEDOR.App).GetField("viewModelLocator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            AndroidHost.Host.Configure(AndroidHost.HostOptions.Parse(new[] { "pelbedor", "--data", data }));
            host.Start(typeof(PELBEDOR.Droid.MainActivity).Assembly);
            Page = host.Show();
        }

        /// <summary>The shown page as text after the last command.</summary>
        public string Page { get; private set; }

        /// <summary>Runs the commands one by one and returns the page then shown.</summary>
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                host.Execute(command);
                for (int i = 0; i < 3; i++)
                {
                    AndroidSystem.WaitForIdle();
                }
                Page = host.Show();
            }
            return Page;
        }

        /// <summary>The number of the shown element whose line ends with "(placeholder)", or is the text.</summary>
        public int Number(string text)
        {
            var match = Regex.Matches(Page, @"^\[(\d+)\] (.*)$", RegexOptions.Multiline).Cast<Match>()
                .LastOrDefault(m => m.Groups[2].Value.TrimEnd().EndsWith("(" + text + ")") || m.Groups[2].Value.TrimEnd() == text);
            return match != null ? int.Parse(match.Groups[1].Value) : throw new InvalidOperationException("not shown: " + text + "\n" + Page);
        }

        /// <summary>Types the value into the field shown with the placeholder.</summary>
        public string Type(string placeholder, string value) => Do($"type {Number(placeholder)} {value}");

        /// <summary>Waits until the shown page holds the text.</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !Page.Contains(text) && DateTime.Now < end; Thread.Sleep(200))
            {
                Page = host.Show();
            }
            return Page.Contains(text) ? Page : throw new InvalidOperationException("not shown: " + text + "\n" + Page);
        }

        public void Dispose()
        {
            AndroidSystem.Reset();
            SimpleIoc.Default.Reset();
            MELTAZA.LANLEBEX.Core.DIProvider.Init(container);
            typeof(PELBEDOR.App).GetField("viewModelLocator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable("HOME", home);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
