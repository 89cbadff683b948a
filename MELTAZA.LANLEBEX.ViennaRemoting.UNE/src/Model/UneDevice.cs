using System.Collections.Generic;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// Device model assembled from the settings XML; it holds the mode, state and slider tables and
    /// the commands that act on them.
    /// </summary>
    public class UneDevice
    {
        /// <summary>
        /// XML1 is the factory settings of the device. It should not be overwritten.
        /// </summary>
        public string Xml1Version { get; set; }

        /// <summary>
        /// XML2 is the actual settings of the device. They can be reset using the factory settings.
        /// </summary>
        public string Xml2Version { get; set; }

        /// <summary>
        /// Kept as a string like the version fields; nothing in these files parses it as a number.
        /// </summary>
        public string Xml2Cnt { get; set; }

        public string Name { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// The dictionary of available modes. Contains Mode.Number and the actual mode object.
        /// </summary>
        public Dictionary<int, Mode> Modes { get; set; }

        /// <summary>
        /// The dictionary of available states. States can be set individually. Contains State.Number and the actual state object.
        /// </summary>
        public Dictionary<int, State> AllStates { get; set; }

        /// <summary>
        /// The dictionary of available sliders. Contains Slider.Number and the actual slider object.
        /// </summary>
        public Dictionary<int, Slider> AllSliders { get; set; }

        /// <summary>
        /// The command to switch to another mode
        /// </summary>
        public Command ModesSwitchCmd { get; set; }

        /// <summary>
        /// The command to retrieve the current mode
        /// </summary>
        public Command ModesGetCmd { get; set; }

        /// <summary>
        /// The command to save the modified sliders to the device's FLASH
        /// </summary>
        public Command SlidersAcceptCmd { get; set; }

        /// <summary>
        /// The command resets changes of the '<see cref="SlidersSetTemporaryCmd"/>' to the last accepted values 
        /// </summary>
        public Command SlidersResetCmd { get; set; }

        /// <summary>
        /// The command sets modified sliders to the device's RAM
        /// </summary>
        public Command SlidersSetTemporaryCmd { get; set; }

        /// <summary>
        /// Command for reading a specific the device's slider value
        /// </summary>
        public Command SlidersGetActualCmd { get; set; }

        /// <summary>
        /// Command for reading the device's slider adjust value
        /// </summary>
        public Command SlidersGetAdjustCmd { get; set; }

        public Command SlidersSetAdjustCmd { get; set; }

        /// <summary>
        /// State for the device's mute state
        /// </summary>
        public State MuteState { get; set; }

        /// <summary>
        /// State for the device's Bluetooth state
        /// </summary>
        public State BluetoothToggleState { get; set; }

        public State HeelheightState { get; set; }

        /// <summary>
        /// Defines if the device is in sleep mode or not.
        /// </summary>
        public bool DeepSleep { get; set; }

        /// <summary>
        /// Raw remote XML text, kept alongside the parsed tables built from it.
        /// </summary>
        public string RemoteXml1 { get; set; }

        public string RemoteXml2 { get; set; }

        public string SlidersXml { get; set; }

        /// <summary>
        /// Icons keyed by number; entries may be null where PictogramFromBytes failed to decode the
        /// bytes.
        /// </summary>
        public Dictionary<int, PictogramImage> AllIcons { get; set; }
    }
}
