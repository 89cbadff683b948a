/*
 * Turns app sleep, start and resume calls into events and reports the running platform. A
 * SleepMode flag links the calls: sleeping sets it, and a resume event is raised only while it is
 * set, so each sleep is followed by at most one resume event.
 */
using System;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using OperatingSystem = MELTAZA.LANLEBEX.Vienna.Core.Services.OperatingSystem;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Services
{
    public class AppLifeCycleService : IAppLifeCycleService
    {
        public event EventHandler AppEnteringModeSleep;
        public event EventHandler AppEnteringModeResume;
        public event EventHandler AppEnteringModeStart;

        public OperatingSystem OperatingSystem
        {
            get
            {
                // Any platform other than the four matched falls through to Unknown.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return OperatingSystem.Android;
                    case Device.iOS:
                        return OperatingSystem.iOS;
                    case Device.UWP:
                        return OperatingSystem.UWP;
                    case Device.macOS:
                        return OperatingSystem.macOS;
                }
                return OperatingSystem.Unknown;
            }
        }

        protected virtual void OnAppEnteringModeSleep()
        {
            SleepMode = true;
            AppEnteringModeSleep?.Invoke(this, new EventArgs());
        }

        protected virtual void OnAppEnteringModeResume()
        {
            // Without a preceding sleep, resume raises nothing, and a second resume after one
            // sleep is also silent.
            if (SleepMode)
            {
                SleepMode = false;
                AppEnteringModeResume?.Invoke(this, new EventArgs());
            }
        }

        public bool SleepMode { get; private set; }

        public void AppEnterModeSleeping()
        {
            OnAppEnteringModeSleep();
        }

        public void AppEnterModeStart()
        {
            // Resume runs first, so a start after a sleep raises resume and then start, while a
            // start with no prior sleep raises only start.
            OnAppEnteringModeResume();
            OnAppEnteringModeStart();
        }

        protected virtual void OnAppEnteringModeStart()
        {
            SleepMode = false;
            AppEnteringModeStart?.Invoke(this, new EventArgs());
        }

        public void AppEnterModeResuming()
        {
            OnAppEnteringModeResume();
        }
    }
}
