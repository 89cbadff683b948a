namespace PELBEDOR.Core.Portable.Constants
{
    /// <summary>
    /// Defines resource file paths to ruleset backup files with different device versions control (0 and 1).
    /// That resource files are sent to the device in case of compatibility problems, when the currently installed ruleset is not supported.
    /// </summary>
    public static class RulesetFileKeys
    {
        /// <summary>
        /// Names of embedded resources, as the namespace followed by the file name. Changing the
        /// case of an extension, such as .XML versus .xml, breaks the lookup.
        /// </summary>
        public const string RULESET_LIBRARY_FILE_PATH = "PELBEDOR.Core.Portable.Resources.RulesetBackupFiles.pelbedor_rulesetlibrary.xml";
        public const string RULESET_SLIDER_FILE_PATH = "PELBEDOR.Core.Portable.Resources.RulesetBackupFiles.pelbedor_rulesetlibrary_slider.xml";
        public const string RULESET_XML1_FILE_PATH = "PELBEDOR.Core.Portable.Resources.RulesetBackupFiles.pelbedor_rulesetlibrary_xml1.XML";
        public const string RULESET_XML2_FILE_PATH = "PELBEDOR.Core.Portable.Resources.RulesetBackupFiles.pelbedor_rulesetlibrary_xml2.XML";
    }
}
