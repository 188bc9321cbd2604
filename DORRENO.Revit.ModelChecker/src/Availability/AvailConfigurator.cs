namespace DORRENO.Revit.ModelChecker.MCCommands.Availability
{
    /// <summary>
    /// Always available, as AvailAbout: the Configurator edits checksets, not models.
    /// </summary>
    public class AvailConfigurator : AvailAbout
    {
    }
}
