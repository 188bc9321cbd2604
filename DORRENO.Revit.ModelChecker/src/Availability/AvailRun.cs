namespace DORRENO.Revit.ModelChecker.MCCommands.Availability
{
    /// <summary>
    /// Available with a model open, as AvailConfig: the checks run on the active model.
    /// </summary>
    public class AvailRun : AvailConfig
    {
    }
}
