/*
 * Downloads a per-product XML update log over HTTP, parses it into build records, and reports
 * which builds are newer than the installed version. The constructor performs the download and
 * parse once, synchronously, and stores success in IsValid. Each build carries a version, release
 * date, description and a list of update items taken from its child nodes. Builds are sorted
 * newest first, so NewBuilds and HasNewBuilds reflect that order when compared against
 * Software.CurrentVersion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml;
using Newtonsoft.Json;


namespace BIT.GraphicElements.Updates
{
	[DebuggerDisplay("BuildVM : {BuildVersion} / {ReleaseDate}")]
	public class BuildVM
	{
		public Version BuildVersion { get; set; } = null;
		public DateTime ReleaseDate { get; set; } = DateTime.MinValue;
		/// <summary>
		/// Uses the current culture's short date format; an unset date shows DateTime.MinValue.
		/// </summary>
		public string DateDisplay { get { return ReleaseDate.ToShortDateString(); } }
		public string Description { get; set; } = null;
		public ObservableCollection<UpdateItem> Updates { get; set; } = null;


		public BuildVM()
		{
			// Guarantees Updates is non-null so ReadBuilds can add items without checking.
			Updates = new ObservableCollection<UpdateItem>();
		}
	}

	public class UpdateDialogVM
	{
		List<BuildVM> _builds = new List<BuildVM>();

		public bool IsValid { get; }
		public bool HasNewBuilds
		{
			get { return _builds.Any(x => x.BuildVersion > Software.CurrentVersion); }
		}
		public List<BuildVM> NewBuilds
		{
			get { return _builds.Where(x => x.BuildVersion > Software.CurrentVersion).ToList(); }
		}
		public BuildVM LatestBuild
		{
			// Returns null when no builds were read.
			get { return _builds.OrderByDescending(x => x.BuildVersion).FirstOrDefault(); }
		}
		public string DownloadURL { get; private set; } = null;
		public string HistoryURL { get; private set; } = null;
		public SoftwareDefinition Software { get; }

		public UpdateDialogVM(SoftwareDefinition software)
		{
			Software = software;
			IsValid = ReadBuilds();
		}

		[Localizable(false)]
		private bool ReadBuilds()
		{
			try
			{
				// With a null resolver, external DTDs and entities are not fetched.
				var xmldoc = new XmlDocument { XmlResolver = null };
				// Spaces are stripped from the title and the UI culture is sent as "l", e.g. "My
				// Tool" in en-US gives "MyTool_UpdateLog.xml?l=en-US".
				var path = System.IO.Path.Combine("http://updates.example/updates/", Software.ShortTitle.Replace(" ", string.Empty) + "_UpdateLog.xml?l=" + System.Globalization.CultureInfo.CurrentUICulture.Name);
				using (var wc = new WebClient())
					xmldoc.LoadXml(wc.DownloadString(path));

				// LastChild is taken as the root so a leading XML declaration is skipped.
				var rootnode = xmldoc.LastChild;
				if (rootnode.Attributes == null) throw new InvalidOperationException("Update dialog xml was invalid, root node had no attributes.");

				// A missing attribute makes the indexer return null, and the resulting exception
				// is caught below as a failed read.
				DownloadURL = rootnode.Attributes["DownloadURL"].Value;
				HistoryURL = rootnode.Attributes["HistoryURL"].Value;

				if(Software.Host != null)
				{
					// Both placeholder tokens are replaced with the host's release version.
					DownloadURL = DownloadURL.Replace("{RevitYear}", Software.Host.ReleaseVersion).Replace("{HostRelease}", Software.Host.ReleaseVersion);
					HistoryURL = HistoryURL.Replace("{RevitYear}", Software.Host.ReleaseVersion).Replace("{HostRelease}", Software.Host.ReleaseVersion);
				}
				
				// Casting each child to XmlElement throws on comment or text nodes, which also
				// ends in a failed read.
				foreach (XmlElement node in rootnode.ChildNodes)
				{
					var newbuild = new BuildVM
					{
						BuildVersion = Version.Parse(node.Attributes["Version"].Value),
						ReleaseDate = DateTime.Parse(node.Attributes["ReleaseDate"].Value),
						Description = node.Attributes["Description"].Value
					};
					foreach (XmlNode childnode in node.ChildNodes)
					{
						if (childnode.Attributes == null) throw new InvalidOperationException("Update dialog xml was invalid, build node had no attributes.");
						newbuild.Updates.Add(new UpdateItem { Text = childnode.Attributes["Description"].Value });
					}
					_builds.Add(newbuild);
				}
				_builds = _builds.OrderByDescending(x => x.BuildVersion).ToList();
			}
			catch
			{
				// Builds added before the failure stay in the list, unsorted.
				return false;
			}
			return true;
		}
	}
}
