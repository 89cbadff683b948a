using System;
using System.Collections.Generic;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// Devices support many modes and user can select corresponding mode according to surrounding environment.
    /// Sliders’ value and status’ range can adjust according to mode.
    /// </summary>
    public class Mode
    {
        /// <summary>
        /// Index of one mode (used for switching mode command)
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Name of mode
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Sliders in the order the mode's "set" entries list them; the deep-sleep slider is never
        /// included.
        /// </summary>
        public List<Slider> Sliders
        {
            get;
            set;
        }

        /// <summary>
        /// States of this mode, except mute, Bluetooth-toggle and heel-height states, which set
        /// flags instead.
        /// </summary>
        public List<State> States
        {
            get;
            set;
        }

        /// <summary>
        /// Linear search; returns null for a negative index, null States or no match.
        /// </summary>
        public State StateByIndexGet(int statusIndex)
        {
            if (statusIndex >= 0 && States != null)
            {
                foreach (State state in States)
                {
                    if (state.Index == statusIndex)
                    {
                        return state;
                    }
                }
            }
            return null;
        }

        public bool DeactivateBluetooth { get; set; }

        public bool Mute { get; set; }

        public bool Heelheight { get; set; }

        public bool DeepSleep { get; set; }

        /// <summary>
        /// Set from the "ICASS" entries; stays 0 when the mode has none.
        /// </summary>
        public int IconIndex { get; set; }
    }
}
