namespace DORRENO.Revit.ModelChecker.MCCommands.Availability
{
    /// <summary>
    /// Available with a model open, as AvailConfig: the last report of the active model is shown.
    /// </summary>
    public class AvailView : AvailConfig
    {
    }
}
