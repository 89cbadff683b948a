namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE
{
    /// <summary>
    /// A command sent to the device.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public Command()
        {
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="command">Command</param>
        public Command(string command) : this()
        {
            // Sets only the command string; Parameter stays null and Timeout stays 0 until
            // assigned.
            this.Cmd = command;
        }

        /// <summary>
        /// Gets or sets the command string
        /// </summary>
        public string Cmd { get; set; }

        /// <summary>
        /// Gets or sets the parameter bytes
        /// </summary>
        public byte[] Parameter { get; set; }

        /// <summary>
        /// Gets or sets the timeout value
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Returns the command string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The parameter bytes are never printed; "..." only marks that some are attached, so a
            // command with parameters reads as e.g. "bw...".
            if (Cmd != null)
                return Cmd + (Parameter != null ? "..." : "");

            // With no command string this falls back to the type name, even if Parameter is set.
            return base.ToString();
        }
    }
}
