using System;
using System.Text;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// Monitoring devices support many kinds of running status to help user to know device’ current status.Such as battery,
    /// Mute,Time and so on.And user can also reset some status to original value.
    /// </summary>
    public class State
    {
        public enum DisplayModes : int
        {
            /// <summary>
            /// No information available...
            /// </summary>
            None = -1,
            /// <summary>
            /// no direct information available but two values
            /// </summary>
            TwoInts = 0,
            /// <summary>
            /// e.g. battery voltage [mV]
            /// </summary>
            OneInt = 1,
            /// <summary>
            /// e.g. version string
            /// </summary>
            Text = 2,
            /// <summary>
            /// e.g. 2015-12-12
            /// </summary>
            Date = 3,
            /// <summary>
            /// Like Mute command
            /// </summary>
            Box = 4,
            /// <summary>
            /// result value corresponds to index value of href list
            /// </summary>
            List = 5,
            /// <summary>
            /// 0xSdd: S=sign, d=2^x, e.g. 0x82=-1, 0x03=+8
            /// </summary>
            SignedByte = 6
        }

        public const byte MAX_STATUSVALUE_LENGTH = 34;

        public State()
        {
            InitializeParser();
        }

        /// <summary>
        /// Clears the previous result first, so a failed or unsupported parse always leaves
        /// IsValidValue false and Value null. Box and List modes are not parsed and return false.
        /// </summary>
        public bool ParseStatusGetCommandFeedback(byte[] feedback)
        {
            InitializeParser();
            DisplayModes mode = DisplayMode;

            Value = null;
            if ((feedback != null) && (mode != DisplayModes.None))
            {
                switch (mode)
                {
                    case DisplayModes.TwoInts:  // no direct information available but two values
                        IsValidValue = ParseTwoInts(feedback);
                        break;
                    case DisplayModes.OneInt:   // one number...
                        IsValidValue = ParseOneInt(feedback);
                        break;
                    case DisplayModes.Text: // text message
                        IsValidValue = ParseText(feedback);
                        break;
                    case DisplayModes.Date:
                        IsValidValue = ParseDate(feedback);
                        break;
                    case DisplayModes.SignedByte: // signed byte (sign not used...???)
                        IsValidValue = ParseSignedByte(feedback);
                        break;
                }
            }
            return IsValidValue;
        }

        /// <summary>
        /// Index of status (used for getting and resetting command)
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Label of status
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        public string Unit
        {
            get;
            set;
        }

        /// <summary>
        /// Command for getting current status
        /// </summary>
        /// <remarks>Used when a fresh status value is wanted</remarks>
        public Command GetCmd
        {
            get;
            set;
        }

        /// <summary>
        /// Command for resetting current status
        /// </summary>
        /// <remarks>Usually the same as getting status</remarks>
        public Command ResetCmd
        {
            get;
            set;
        }

        /// <summary>
        /// Display controls ("as bit field &lt;129 099 006&gt;" means...)
        /// </summary>
        /// <remarks>
        /// <see cref="DisplayModes"/>
        /// </remarks>
        public DisplayModes DisplayMode
        {
            get;
            set;
        }

        /// <summary>
        /// Is device support user editable independent status
        /// </summary>
        public bool Resetable
        {
            get
            {
                // Resetable only when both commands are non-empty and differ; a reset command
                // equal to the get command means nothing can be reset.
                if (this.GetCmd != null)
                    if ((this.GetCmd.Cmd != null) && (this.GetCmd.Cmd.Length > 0))
                        if (this.ResetCmd != null)
                            if ((this.ResetCmd.Cmd != null) && (this.ResetCmd.Cmd.Length > 0))
                                return (!(this.GetCmd.Cmd.Equals(this.ResetCmd.Cmd)));
                return false;
            }
        }

        /// <summary>
        /// is Value valid?
        /// </summary>
        public bool IsValidValue
        {
            get;
            set;
        }

        public override string ToString()
        {
            object value = Value;
            object value2 = Value2;
            switch (DisplayMode)
            {
                case DisplayModes.TwoInts:
                    // Two values are shown with an "h" suffix, e.g. "5h / 12h"; "..." while
                    // invalid.
                    return (IsValidValue ? value + "h / " + value2 + "h" : "...");
                case DisplayModes.OneInt:
                case DisplayModes.SignedByte:
                    return (IsValidValue ? value + (Unit != null ? " " + Unit : "") : "...");
                case DisplayModes.Text:
                    return (IsValidValue ? (string)value : "");
                case DisplayModes.Date:
                    // Value is a DateTime here whenever IsValidValue is true, since ParseDate
                    // succeeds only on a constructed date.
                    return (IsValidValue ? ((DateTime)value).ToString("dd.MM.yyyy") : "");
            }
            return "";
        }

        private void InitializeParser()
        {
            Value = null;
            Value2 = null;
            IsValidValue = false;
        }

        private object Value
        { get; set; }

        private object Value2
        { get; set; }

        private bool ParseText(byte[] feedback)
        {
            if (feedback == null)
            {
                return false;
            }
            try
            {
                Value = Encoding.UTF8.GetString(feedback, 0, feedback.Length);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool ParseSignedByte(byte[] feedback)
        {
            if (feedback == null)
            {
                return false;
            }
            if (feedback.Length == 1)
            {
                Value = (sbyte)feedback[0];
                return true;
            }
            return false;
        }

        private bool ParseDate(byte[] feedback)
        {
            if (feedback != null)
            {
                switch (feedback.Length)
                {
                    // Year high byte first, e.g. 07 E0 0C 1F gives 0x07E0 = 2016, month 12, day
                    // 31; the bytes are swapped for BitConverter on a little-endian platform.
                    case 4: // new Version
                        // year (2 bytes, high byte first), month (1 byte), day (1 byte)
                        Int16 year = BitConverter.ToInt16(new byte[] { feedback[1], feedback[0] }, 0);
                        Value = DateSetToValue(feedback[3], feedback[2], year);
                        return (Value != null);
                    case 5: // old version
                        // month (byte 3), year - 2000 (byte 4); day is always 1
                        Value = DateSetToValue(0x01, feedback[3], 2000 + feedback[4]);
                        return (Value != null);
                }
            }
            return false;
        }

        private static object DateSetToValue(byte day, byte month, int year)
        {
            object retDate = null;
            try
            {
                // An impossible date such as month 13 or day 0 throws here and yields null, making
                // the parse report invalid.
                retDate = new DateTime(year, month, day);
            }
            catch { }
            return retDate;
        }

        /// <summary>
        /// Splits 4 bytes into two 16-bit or 8 bytes into two 32-bit little-endian values; the
        /// first part fills Value, the second Value2, and only the second part's result is
        /// returned.
        /// </summary>
        private bool ParseTwoInts(byte[] feedback)
        {
            if (feedback != null)
            {
                byte[] newFeedback;
                switch (feedback.Length)
                {
                    case 4:
                        newFeedback = new byte[2];
                        newFeedback[0] = feedback[0];
                        newFeedback[1] = feedback[1];
                        ParseOneInt(newFeedback);
                        newFeedback[0] = feedback[2];
                        newFeedback[1] = feedback[3];
                        return ParseOneInt(newFeedback, true);
                    case 8:
                        newFeedback = new byte[4];
                        newFeedback[0] = feedback[0];
                        newFeedback[1] = feedback[1];
                        newFeedback[2] = feedback[2];
                        newFeedback[3] = feedback[3];
                        ParseOneInt(newFeedback);
                        newFeedback[0] = feedback[4];
                        newFeedback[1] = feedback[5];
                        newFeedback[2] = feedback[6];
                        newFeedback[3] = feedback[7];
                        return ParseOneInt(newFeedback, true);
                }
            }

            return false;
        }

        private bool ParseOneInt(byte[] feedback, bool assignToValue2 = false)
        {
            if ((feedback != null) && (feedback.Length > 0))
            {
                // BitConverter reads in platform order, and the feedback is read as little-endian,
                // so other platforms are refused rather than misread.
                if (!BitConverter.IsLittleEndian) throw new NotSupportedException("This platform is not supported (Big Endian)!");
                switch (feedback.Length)
                {
                    case 1:
                        // A single byte always goes to Value regardless of assignToValue2.
                        Value = feedback[0];
                        return true;
                    case 2:
                        AssignValue(BitConverter.ToUInt16(feedback, 0), assignToValue2);
                        return true;
                    case 4:
                        // e.g. 10 27 00 00 gives 0x2710 = 10000.
                        AssignValue(BitConverter.ToUInt32(feedback, 0), assignToValue2);
                        return true;
                }
            }
            return false;
        }

        private void AssignValue(object value, bool assignToValue2 = false)
        {
            if (assignToValue2)
            {
                Value2 = value;
            }
            else
            {
                Value = value;
            }
        }

        private static byte[] ChangeEndian(byte[] byaSource)
        {
            byte[] retVal = new byte[] { };
            if ((byaSource != null) && (byaSource.Length > 0))
            {
                retVal = new byte[byaSource.Length];
                for (int i = (retVal.Length - 1), j = 0; i >= 0; retVal[j++] = byaSource[i--]) ;
            }
            return retVal;
        }
    }
}
