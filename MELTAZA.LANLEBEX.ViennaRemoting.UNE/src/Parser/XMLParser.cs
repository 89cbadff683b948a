/*
 * Builds a UneDevice from three XML texts. The second document supplies the string table, mode
 * icon assignments, the list of offered modes, version, count, language and name. The first
 * document supplies icons, slider labels and types, states, mode definitions and the device-wide
 * commands, and the sliders document supplies the numeric slider values. The passes must run in
 * this order: the string table is filled before anything looks up names, sliders and states are
 * keyed before modes refer to them, and the sleep slider index found in the slider pass is what
 * the mode pass filters out. The byte overload only turns bytes into text and hands off to the
 * string overload, while ParseRemoteFileCount reads just the Cnt value.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser
{
    public class XmlParser
    {
        public static UneDevice CreateFromXml(string remoteXml1, string remoteXml2, string slidersXml)
        {
            // Nothing in this method catches exceptions, so malformed or null XML makes
            // XDocument.Parse throw straight to the caller and no device is returned.
            var remoteXMLDoc1 = XDocument.Parse(remoteXml1);
            var remoteXMLDoc2 = XDocument.Parse(remoteXml2);
            var SlidersXMLDoc = XDocument.Parse(slidersXml);

            UneDevice uneDevice = new UneDevice();
            uneDevice.RemoteXml1 = remoteXml1;
            uneDevice.RemoteXml2 = remoteXml2;
            uneDevice.SlidersXml = slidersXml;

            // Maps each string index to its text. Slider, state and mode names are only indices
            // into this table and are resolved through GetText.
            Dictionary<int, string> allTexts = new Dictionary<int, string>(); // all texts
            foreach (XElement element in remoteXMLDoc2.Descendants("STRGS").Descendants("string"))
            {
                string sIndex = GetElementValue(element.Element("ind"));
                string sText = GetElementValue(element.Element("txt"));
                // Dictionary.Add throws ArgumentException on a repeated ind, so one duplicate
                // string entry aborts the whole parse.
                allTexts.Add(DataConverter.Unsigned16BitHexToInt(sIndex), sText);
            }

            Dictionary<int, PictogramImage> allIcons = new Dictionary<int, PictogramImage>(); // all icons (non-animated)
            foreach (XElement element in remoteXMLDoc1.Descendants("ICONS").Descendants("Pictr"))
            {
                string sIndex = GetElementValue(element.Element("ind"));
                PictogramImage pict = DataConverter.PictogramFromBytes(DataConverter.HexStringToBytes(GetElementValue(element.Element("con"))));
                // Icons whose pictogram comes back null are skipped rather than stored, and a
                // repeated icon index throws just like a repeated string index.
                if (pict != null) allIcons.Add(DataConverter.Unsigned16BitHexToInt(sIndex), pict);
            }
            uneDevice.AllIcons = allIcons;

            // SLIDERS FORMAT 1:

            //<Slider>
            //  <ind>0100</ind>       // <ind>25xx</ind>
            //  <low>4600</low>       // <low>02EE</low>
            //  <hig>E001</hig>       // <hig>E703</hig>
            //  <min>0000</min>       // <min>F0FF</min>
            //  <max>6400</max>       // <max>6400</max>
            //  <stp>0100</stp>       // <stp>0100</stp>
            //  <act>2A00</act>       // <act>D200</act>
            //  <adj>E000</adj>       // <adj>1E00</adj>
            //  <nam>18</nam>
            //</Slider>

            // SLIDERS FORMAT 2:

            //<SLIDERS>
            //  <Slider>
            //    <ind>1901</ind>
            //    <low>0400</low>
            //    <hig>6400</hig>
            //    <min>C8FF</min>
            //    <max>6400</max>
            //    <stp>1000</stp>
            //    <act>BA00</act>
            //    <adj>5800</adj>
            //    <nam>02</nam>
            //  </Slider>
            //</SLIDERS

            Dictionary<int, Slider> allSliders = SlidersXMLDoc.Descendants("Slider").Select(element => new Slider
            {
                Index = ParseUnsigned16BitHexElement(element.Element("ind")),
                Low = ParseSigned16BitHexElement(element.Element("low")),
                Hig = ParseSigned16BitHexElement(element.Element("hig")),
                Min = ParseSigned16BitHexElement(element.Element("min")),
                Max = ParseSigned16BitHexElement(element.Element("max")),
                Stp = ParseSigned16BitHexElement(element.Element("stp")),
                Act = ParseSigned16BitHexElement(element.Element("act")),
                Adj = ParseSigned16BitHexElement(element.Element("adj")),
                Code = GetElementValue(element.Element("nam")),
            }).ToDictionary(slider => slider.Index);
            // The dictionary built just above keys each slider by its ind, and ToDictionary throws
            // on a duplicate. At this point sliders carry only numbers; name, type and labels are
            // filled in by the next loop. These same Slider objects are later shared by the device
            // and by every mode that lists them.
            uneDevice.AllSliders = allSliders;
            // Stays -1 when no slider has the sleep type. Mode set indices are masked to a
            // non-negative byte, so -1 never matches one of them.
            int deepSleepIndex = -1;
            foreach (XElement element in remoteXMLDoc1.Descendants("SLIDERS").Descendants("Slider"))
            {
                //<nam>0001</nam>
                //<tit>0004</tit>
                //<unt>0000</unt>
                //<mil>0005</mil>
                //<mal>0006</mal>
                //<mod>0000</mod>

                int sliderIndex = ParseUnsigned16BitHexElement(element.Element("ind"));
                int elementType = ParseUnsigned16BitHexElement(element.Element("mod"));
                // A sleep-type entry is not labelled as a slider. It only marks the device as
                // supporting deep sleep and remembers its index for the mode pass.
                if (elementType == (int)SliderType.Sleep)
                {
                    uneDevice.DeepSleep = true;
                    deepSleepIndex = sliderIndex;
                }
                else
                {
                    Slider slider;
                    // TryGetValue leaves slider null when the sliders document has no entry with
                    // this index, so such remote entries are ignored.
                    allSliders.TryGetValue(sliderIndex, out slider);
                    if (slider != null)
                    {
                        // A name index missing from the string table, or -1 from a missing
                        // element, gives a null name rather than an exception.
                        slider.Name = GetText(ParseUnsigned16BitHexElement(element.Element("nam")), allTexts);
                        slider.Type = elementType;
                        int unitLabelIndex = ParseUnsigned16BitHexElement(element.Element("unt"));
                        slider.UnitLabel = GetText(unitLabelIndex, allTexts);

                        int minLabelIndex = ParseUnsigned16BitHexElement(element.Element("mil"));
                        slider.MinLabel = GetText(minLabelIndex, allTexts);

                        int maxLabelIndex = ParseUnsigned16BitHexElement(element.Element("mal"));
                        slider.MaxLabel = GetText(maxLabelIndex, allTexts);
                    }
                }
            }


            Dictionary<int, State> allStates = new Dictionary<int, State>(); // all States
            foreach (XElement element in remoteXMLDoc1.Descendants("STATE").Descendants("state"))
            {

                //<ind>0001</ind>
                //<piz>0000</piz>
                //<con>0000</con>
                //<nam>0049</nam>
                //<unt>0076</unt>
                //<unb>0000</unb>
                //<unm>0000</unm>
                //<mod>0001</mod>
                //<cma > 00 05 0000 0000 01 0000 0000 0000 0000 0550 0000 0000 1f00 074b 8029 0000 00 </cma>
                //<oua > 00 0614 00 </oua>
                //<cmr > 04 05 0000 0000 01 0000 0000 0000 0000 0121 d101 0000 1f00 034d 0000 0000 01 </cmr>
                //<our > 04 1f00</our>

                State state = new State
                {
                    Index = ParseUnsigned16BitHexElement(element.Element("ind")),
                    Name = GetText(ParseUnsigned16BitHexElement(element.Element("nam")), allTexts),
                    Unit = GetText(ParseUnsigned16BitHexElement(element.Element("unt")), allTexts),
                    GetCmd = CreateCommand(element, "cma", "oua"),
                };
                // The command parameter is the state index cast to a byte, so in the default
                // unchecked context only the low byte is sent. For example, index 0x0114 becomes
                // 0x14.
                state.GetCmd.Parameter = new byte[] { (byte)state.Index };
                // ResetCmd is always created, but its Cmd is null when cmr is absent. IsMuteState
                // and the other classifiers call Cmd.Equals on it, so every state a mode refers to
                // needs a cmr element.
                state.ResetCmd = CreateCommand(element, "cmr", "our");
                state.ResetCmd.Parameter = new byte[] { (byte)state.Index };
                // The mod value is cast without a range check, and a missing mod gives -1, which
                // is DisplayModes.None. Any mode that State.ParseStatusGetCommandFeedback does not
                // handle, such as Box or List, leaves the value invalid.
                state.DisplayMode = (State.DisplayModes)ParseUnsigned16BitHexElement(element.Element("mod"));
                allStates.Add(state.Index, state);
            }
            uneDevice.AllStates = allStates;
            Dictionary<int, Mode> allModes = new Dictionary<int, Mode>(); // all modes
            foreach (XElement element in remoteXMLDoc1.Descendants("MODES").Descendants("Modus"))
            {
                //<ind>0005</ind>
                //<nam>000B</nam>
                //<sod>08000000</sod>
                //<setgr n = '08' >
                //  <set>08000000</set>
                //</setgr>
                //<stagr n = '07' >
                //  <sta>0D000000</sta>
                //</stagr>

                Mode mode = new Mode();
                mode.Index = ParseUnsigned16BitHexElement(element.Element("ind"));
                mode.Name = GetText(ParseUnsigned16BitHexElement(element.Element("nam")), allTexts);

                mode.Sliders = new List<Slider>();
                foreach (XElement setElement in element.Descendants("setgr").Descendants("set"))
                {
                    // Only the low byte of the set value is compared with slider indices. For
                    // example, a parsed 0x0108 becomes 0x08, so sliders keyed above 0xFF can never
                    // be reached from a mode.
                    int sliderIndex = DataConverter.Unsigned16BitHexToInt(setElement.Value);
                    sliderIndex &= 0xFF;
                    // The sleep slider sets the mode's DeepSleep flag instead of joining its
                    // slider list. Indices with no known slider are dropped without error.
                    if (sliderIndex == deepSleepIndex)
                        mode.DeepSleep = true;
                    else if (allSliders.ContainsKey(sliderIndex))
                        mode.Sliders.Add(allSliders[sliderIndex]);
                }

                mode.States = new List<State>();
                foreach (XElement stateElement in element.Descendants("stagr").Descendants("sta"))
                {
                    // Unlike slider indices, state indices are used unmasked. Indices with no
                    // known state are dropped.
                    int stateIndex = DataConverter.Unsigned16BitHexToInt(stateElement.Value);
                    if (allStates.ContainsKey(stateIndex))
                    {
                        State modeState = allStates[stateIndex];
                        // The checks run in order mute, Bluetooth, heel height. A matching state
                        // raises the mode flag and is stored on the device instead of in the
                        // mode's list. Because states are shared objects, every mode that
                        // references one stores the same instance on the device. Only states that
                        // match none of the checks become ordinary mode states.
                        if (IsMuteState(modeState))
                        {
                            mode.Mute = true;
                            uneDevice.MuteState = modeState;
                        }
                        else if (IsBluetoothToggleState(modeState))
                        {
                            mode.DeactivateBluetooth = true;
                            uneDevice.BluetoothToggleState = modeState;
                        }
                        else if (IsHeelHeightState(modeState))
                        {
                            mode.Heelheight = true;
                            uneDevice.HeelheightState = modeState;
                        }
                        else
                            mode.States.Add(modeState);
                    }
                }

                allModes.Add(mode.Index, mode);
            }

            // Assigns each mode its icon from ICASS. Modes with no ICASS entry keep IconIndex 0,
            // and an entry without piz sets -1.
            foreach (XElement element in remoteXMLDoc2.Descendants("ICASS").Descendants("modus"))
            {
                int modeIndex = ParseUnsigned16BitHexElement(element.Element("ind"));
                int iconIndex = ParseUnsigned16BitHexElement(element.Element("piz"));

                foreach (KeyValuePair<int, Mode> kvp in allModes)
                {
                    if (modeIndex == kvp.Key)
                    {
                        kvp.Value.IconIndex = iconIndex;
                    }

                }
            }
            foreach (XElement element in remoteXMLDoc2.Descendants("ICASS").Descendants("modus"))
            {
                int modeIndex = ParseUnsigned16BitHexElement(element.Element("ind"));
                int iconIndex = ParseUnsigned16BitHexElement(element.Element("piz"));

                foreach (KeyValuePair<int, Mode> kvp in allModes)
                {
                    if (modeIndex == kvp.Key)
                    {
                        kvp.Value.IconIndex = iconIndex;
                    }

                }
            }
            // MODESV2 is preferred whenever it exists, and MODES is the fallback. Here the value
            // of each mod element is itself the mode index, not an ind child.
            IEnumerable<XElement> modes = remoteXMLDoc2.Descendants("MODESV2").Any()
                    ? remoteXMLDoc2.Descendants("MODESV2").Descendants("mod")
                    : remoteXMLDoc2.Descendants("MODES").Descendants("mod");
            uneDevice.Modes = new Dictionary<int, Mode>();
            foreach (XElement element in modes)
            {
                int modeIndex = ParseUnsigned16BitHexElement(element);
                // The indexer throws KeyNotFoundException when a listed mode has no definition in
                // the first document, and Add throws on a mode listed twice. Defined modes that
                // are not listed are left out of the device.
                uneDevice.Modes.Add(modeIndex, allModes[modeIndex]);
            }

            // First() throws InvalidOperationException when no Ver element exists, so a version is
            // required in both documents.
            uneDevice.Xml1Version = remoteXMLDoc1.Descendants("Ver").First().Value;
            // Device-wide commands come from the first MODES or SLIDERS element under XML01. Each
            // command tag is paired with its matching timeout tag.
            uneDevice.ModesSwitchCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("MODES").First(), "cm1", "ou1");
            uneDevice.ModesGetCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("MODES").First(), "cm2", "ou2");
            uneDevice.SlidersAcceptCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("SLIDERS").First(), "cmo", "ouo");
            uneDevice.SlidersResetCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("SLIDERS").First(), "cmr", "our");
            uneDevice.SlidersSetTemporaryCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("SLIDERS").First(), "cmt", "out");
            uneDevice.SlidersGetActualCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("SLIDERS").First(), "cma", "oua");
            uneDevice.SlidersGetAdjustCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("SLIDERS").First(), "cmg", "oug");
            uneDevice.SlidersSetAdjustCmd = CreateCommand(remoteXMLDoc1.Descendants("XML01").Descendants("SLIDERS").First(), "cms", "ous");

            uneDevice.Xml2Version = remoteXMLDoc2.Descendants("Ver").First().Value;
            uneDevice.Xml2Cnt = remoteXMLDoc2.Descendants("Cnt").First().Value;
            // Lng is used only when exactly one exists. Otherwise LngV2 must be present or First()
            // throws, and the device name follows the same rule.
            uneDevice.Language = remoteXMLDoc2.Descendants("Lng").Count() == 1 ? remoteXMLDoc2.Descendants("Lng").First().Value : remoteXMLDoc2.Descendants("LngV2").First().Value;
            uneDevice.Name = remoteXMLDoc2.Descendants("Nam").Count() == 1 ? remoteXMLDoc2.Descendants("Nam").First().Value : remoteXMLDoc2.Descendants("NamV2").First().Value;

            return uneDevice;
        }

        /// <summary>
        /// Returns null for a missing child, so optional elements can be read without checks at
        /// each call site.
        /// </summary>
        private static string GetElementValue(XElement element)
        {
            return element != null
                ? element.Value
                : null;
        }

        /// <summary>
        /// Like the other Parse helpers, it returns -1 when the element is missing, so callers need
        /// no null checks.
        /// </summary>
        private static int ParseUnsigned8BitHexElement(XElement element)
        {
            return element != null
                ? DataConverter.Unsigned8BitHexToInt(element.Value)
                : -1;
        }

        private static int ParseSigned16BitHexElement(XElement element)
        {
            return element != null
                ? DataConverter.Signed16BitHexToInt(element.Value)
                : -1;
        }

        private static int ParseUnsigned16BitHexElement(XElement element)
        {
            return element != null
                ? DataConverter.Unsigned16BitHexToInt(element.Value)
                : -1;
        }





        // ============================================================================
        // From UNE File bytes!!!

        public static UneDevice CreateFromXml(byte[] xml1, byte[] xml2, byte[] xmlSliders)
        {
            // The first document is always decoded with the flag false and the sliders document
            // always with true. The second document is decoded with false first and decoded again
            // with true only when that text contains NamV2.
            string sXml1 = DataConverter.BytesToText(xml1, false);
            string sXml2 = DataConverter.BytesToText(xml2, false);
            if (sXml2.Contains("NamV2"))
            {
                sXml2 = DataConverter.BytesToText(xml2, true);
            }
            string sXmlSliders = DataConverter.BytesToText(xmlSliders, true);
            return CreateFromXml(sXml1, sXml2, sXmlSliders);
        }

        public static string ParseRemoteFileCount(byte[] xml)
        {
            // Reads only the first Cnt element with a regular expression, so the rest of the
            // document does not have to be well-formed XML. It returns null when no Cnt is found,
            // and a null array throws.
            string sXml = Encoding.GetEncoding("windows-1252").GetString(xml, 0, xml.Length);
            Match matchData = Regex.Match(sXml, "<Cnt>([^<]*)</Cnt>");
            if (matchData.Success)
            {
                return matchData.Groups[1].Value;
            }
            else
            {
                return null;
            }
        }




        /// <summary>
        /// the cmd string of the reset command is "bs" for commands "Mute on/off" (mode without EQ)
        /// </summary>
        private static readonly string MUTE_MODE_INDICATOR_STATE = "bs";

        /// <summary>
        /// the cmd string of the reset command is "bj" for commands "Mute on", "Mute off" and "Adaptive on/off" on index (a1 for modes with EQ_None, 14 for modes with other EQ)
        /// </summary>
        private static readonly string COMMANDS_INDICATOR_STATE = "bj";

        /// <summary>
        /// the index is "a1" for modes with EQ_None, 0x14 for modes with other EQ
        /// </summary>
        private static readonly int NEWMUTE_INDEX = 0x14;

        /// <summary>
        /// Paired with the "bj" reset command, this index marks the Bluetooth toggle state.
        /// </summary>
        private static readonly int BT_TOGGLE_INDEX = 0x17;

        /// <summary>
        /// Any state whose reset command is "bu" is treated as the heel height state, whatever its
        /// index.
        /// </summary>
        private static readonly string COMMANDS_INDICATOR_HEELHEIGHT = "bu";

        /// <summary>
        /// A "bs" reset command always means mute, while "bj" means mute only at index 0x14. For
        /// example, a "bj" state with index 0x17 fails both tests here and is then caught by
        /// IsBluetoothToggleState.
        /// </summary>
        private static bool IsMuteState(State state)
        {
            if (state.ResetCmd.Cmd.Equals(MUTE_MODE_INDICATOR_STATE))
            {
                return true;
            }
            if (state.ResetCmd.Cmd.Equals(COMMANDS_INDICATOR_STATE) && state.Index == NEWMUTE_INDEX)
            {
                return true;
            }
            return false;
        }

        private static bool IsBluetoothToggleState(State state)
        {
            return state.ResetCmd.Cmd.Equals(COMMANDS_INDICATOR_STATE) && state.Index == BT_TOGGLE_INDEX;
        }
        private static bool IsHeelHeightState(State state)
        {
            return state.ResetCmd.Cmd.Equals(COMMANDS_INDICATOR_HEELHEIGHT);
        }

        /// <summary>
        /// Always returns a new Command. When the tags are missing, Cmd is null and Timeout is -1.
        /// The element itself must not be null, or Element throws.
        /// </summary>
        private static Command CreateCommand(XElement element, string commandTag, string timeoutTag)
        {
            return new Command() 
            {
                Cmd = GetElementValue(element.Element(commandTag)),
                Timeout = ParseUnsigned16BitHexElement(element.Element(timeoutTag))
            };
        }

        /// <summary>
        /// Returns null for any index not in the table, including the -1 produced by missing
        /// elements, so names and labels may be null.
        /// </summary>
        private static string GetText(int index, Dictionary<int, string> allStrings)
        {
            if (!allStrings.ContainsKey(index))
            {
                return null;
            }
            return allStrings[index];
        }
    }
}
