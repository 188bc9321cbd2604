namespace BIT.GraphicElements
{
	/// <summary>What an About dialog shows of a product.</summary>
	public class AboutVM
	{
		public AboutVM(SoftwareDefinition software)
		{
			Title = software.Title;
			Version = software.CurrentVersion?.ToString();
		}

		public string Title { get; }
		public string Version { get; }
	}
}
