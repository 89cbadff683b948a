namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// Limits, values and labels of one adjustable slider, merged from the sliders XML and the
    /// first XML.
    /// </summary>
    public class Slider
    {
        /// <summary>
        /// Index of slider (used for run command)
        /// </summary>
        public int Index { get; set; }

        public bool Modifiable { get; set; }

        /// <summary>
        /// Name of slider
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Function code
        /// </summary>
        public string Code { get; set; }

        public string UnitLabel { get; set; }

        public string MinLabel { get; set; }

        public string MaxLabel { get; set; }

        /// <summary>
        /// The "mod" value from the first XML; 0 when the slider had no entry there.
        /// </summary>
        public int Type { get; set; }

        public int Low { get; set; }

        public int Hig { get; set; }

        /// <summary>
        /// Minimum value of slider (mandatory)
        /// </summary>
        public int Min { get; set; }

        /// <summary>
        /// Maximum value of slider (mandatory)
        /// </summary>
        public int Max { get; set; }

        public int Stp { get; set; }

        /// <summary>
        /// Value of slider
        /// </summary>
        public int Act { get; set; }

        /// <summary>
        /// Signed 16-bit values read from hex; -1 when the element is missing.
        /// </summary>
        public int Adj { get; set; }
    }
}
