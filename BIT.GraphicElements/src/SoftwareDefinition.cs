using System;

namespace BIT.GraphicElements
{
	/// <summary>Describes a running add-in: its titles, its version and the application that hosts it.</summary>
	public class SoftwareDefinition
	{
		public string Title { get; set; }
		public string ShortTitle { get; set; }
		public Version CurrentVersion { get; set; }
		public HostDefinition Host { get; set; }
	}

	/// <summary>The host application of an add-in (e.g. the Revit release "2024").</summary>
	public class HostDefinition
	{
		public string Name { get; set; }
		public string ReleaseVersion { get; set; }
	}
}
