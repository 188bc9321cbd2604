namespace DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig
{
    /// <summary>
    /// The settings a prebuilt check keeps in the checkset (xml element PrebuiltOptions).
    /// </summary>
    public interface IPrebuiltOptions
    {
        /// <summary>
        /// The options classes hold only bools and strings, so the shallow MemberwiseClone gives a
        /// copy that can be edited without touching the original.
        /// </summary>
        IPrebuiltOptions Clone();
    }

    /// <summary>Worksets check: list the worksets with their element counts</summary>
    public class OptionsWorksets : IPrebuiltOptions
    {
        public bool ShowCounts { get; set; }

        public IPrebuiltOptions Clone() => (IPrebuiltOptions)MemberwiseClone();
    }

    /// <summary>Design options check: list the options with their element counts</summary>
    public class OptionsDesignOptions : IPrebuiltOptions
    {
        public bool ShowCounts { get; set; }

        public IPrebuiltOptions Clone() => (IPrebuiltOptions)MemberwiseClone();
    }

    /// <summary>File name check: the regular expression the file name must match</summary>
    public class OptionsFileName : IPrebuiltOptions
    {
        public string FileNamePattern { get; set; }

        public IPrebuiltOptions Clone() => (IPrebuiltOptions)MemberwiseClone();
    }

    /// <summary>Warnings check: list the warnings, not only count them</summary>
    public class OptionsWarnings : IPrebuiltOptions
    {
        public bool ShowList { get; set; }

        public IPrebuiltOptions Clone() => (IPrebuiltOptions)MemberwiseClone();
    }
}
