/*
 * Builds the view models for a model-check report. FileReportVM holds one Revit file's results as
 * a list of headings, and CheckVM is a single check in a section, with its filters, result and
 * prebuilt options. When a report is run, the first constructor clones every heading of the
 * configuration except the "<--Unused-->" one, so the report's tree is separate from the
 * configuration's. The second constructor rebuilds a past report from a file path, config path and
 * date string, and leaves Headings empty. Report totals are sums over headings of the pass, fail,
 * report, skipped and error counts, and each CheckVM reports each of these as 1 or 0 from its
 * CheckResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using BIT.GraphicElements;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel
{
	[System.Diagnostics.DebuggerDisplay("{DisplayName} : {OverallResult}")]
	public class FileReportVM : NotifyBase
	{
		/// <summary>
		/// Stays null when the reading constructor finds no config file, until SetCachedConfig
		/// assigns a metadata-only one.
		/// </summary>
		private ConfigurationVM _config;
		private List<HeadingVM> _headings = new List<HeadingVM>();
		private string _revitFile;
		/// <summary>
		/// When non-empty, DateDisplay returns this text as-is instead of formatting ReportDate.
		/// </summary>
		private readonly string _dateOverride = "";
		/// <summary>
		/// When non-empty, ConfigFile returns this text instead of reading the configuration's
		/// FileDisplay.
		/// </summary>
		private readonly string _configPathOverride = string.Empty;

		/// <summary>
		/// Main constructor - used when running a report.
		/// </summary>
		/// <param name="config"></param>
		/// <param name="revitFile"></param>
		public FileReportVM(ConfigurationVM config, string revitFile)
		{
			_config = config;
			// CloneStructure reads _config.Headings, so _config must be assigned before this call.
			CloneStructure();

			// ReportDate is set only here; in the reading constructor it stays DateTime.MinValue.
			ReportDate = DateTime.Now;
			_revitFile = revitFile;
		}

		/// <summary>
		/// Meant to read a previous report's results to show the results.
		/// </summary>
		/// <param name="revFile"></param>
		/// <param name="configFile"></param>
		/// <param name="rptDate"></param>
		public FileReportVM(string revFile, string configFile, string rptDate)
		{
			_revitFile = revFile;
			_dateOverride = rptDate;

			// Three outcomes: an existing file is loaded as a ConfigurationVM; a missing path in
			// the template folder shows the unsaved-config label; any other missing path is shown
			// verbatim. In the last two cases _config stays null.
			if (File.Exists(configFile))
			{
				_config = new ConfigurationVM(configFile);
			}
			else if (SharedData.IsPathInTemplateFolder(configFile))
			{
				_configPathOverride = MCResources.DefaultText_UnsavedConfig;
			}
			else
			{
				_configPathOverride = configFile;
			}
		}

		public List<HeadingVM> Headings
		{
			get
			{
				return _headings;
			}
			set
			{
				_headings = value;
				OnPropertyChanged("Headings");
			}
		}

		public string RevitFile
		{
			get
			{
				if (!string.IsNullOrEmpty(_revitFile))
				{
					return _revitFile;
				}

				return MCResources.DefaultText_UnsavedFile;
			}
			set
			{
				_revitFile = value;
				OnPropertyChanged("RevitFile");
				// RevitFileName is also derived from _revitFile, so both names are notified.
				OnPropertyChanged("RevitFileName");
			}
		}

		/// <summary>
		/// For an unsaved file this is the unsaved-file label passed through
		/// GetFileNameWithoutExtension.
		/// </summary>
		public string DisplayName => Path.GetFileNameWithoutExtension(RevitFile);

		public ConfigurationVM Configuration => _config;

		public DateTime ReportDate { get; }

		#region Read-Only properties

		public string RevitFileName
		{
			get
			{
				if (!string.IsNullOrEmpty(_revitFile))
				{
					return Path.GetFileName(_revitFile);
				}

				return MCResources.DefaultText_UnsavedFile;
			}
		}

		public string DateDisplay
		{
			get
			{
				if (!string.IsNullOrEmpty(_dateOverride))
				{
					return _dateOverride;
				}

				// ReportDate is MinValue only for reports built by the reading constructor, so
				// those show the override or the unknown-date label.
				if (ReportDate != DateTime.MinValue)
				{
					return ReportDate.ToLongDateString() + " - " + ReportDate.ToLongTimeString();
				}

				return MCResources.Label_UnknownLastUpdateDate;
			}
		}

		public string ConfigFile
		{
			get
			{
				if (!string.IsNullOrEmpty(_configPathOverride))
				{
					return _configPathOverride;
				}

				return _config.FileDisplay;
			}
		}

		public double PassPercent
		{
			get
			{
				var totalPass = Headings.Sum(x => x.PassChecks);
				var totalFail = Headings.Sum(x => x.FailChecks);

				// With no pass or fail checks (only reporting, skipped or error ones) this returns
				// 100 instead of dividing by zero.
				if (totalPass == 0 && totalFail == 0)
				{
					return (1.0) * 100;
				}

				// Example: 3 passes and 1 failure give 3 / 4 * 100 = 75.
				return ((double) totalPass / (totalPass + totalFail)) * 100;
			}
		}

		public string PassPercentText
		{
			get
			{
				// Uses the same guard as PassPercent, so the 100 returned when nothing passed or
				// failed is never shown as text.
				if (PassCount != 0 || FailCount != 0)
				{
					return Math.Round(PassPercent, 0) + "%";
				}

				return string.Empty;
			}
		}

		public bool HasPassFail => PassCount > 0 || FailCount > 0;

		public string CheckBreakdown
		{
			get
			{
				var passConverter = new ConvPassRange();
				// The converter maps the percentage to a brush, and the brush's string form is put
				// into the pass entry of the breakdown.
				var passPercent = (SolidColorBrush)passConverter.Convert(PassPercent, typeof(SolidColorBrush), null, CultureInfo.CurrentUICulture);
				if (passPercent == null)
				{
					throw new InvalidOperationException("Brush could not be converted");
				}

				var hasPassFail = PassCount > 0 || FailCount > 0;
				// The total entry is always present; each later entry is added only when its count
				// applies. The entries are joined with ", ", so a report with only reporting
				// checks yields two entries.
				var checkList = new List<string>
				{
					string.Format(MCResources.ResultBreakdown_File_Checks, TotalCount)
				};
				if (hasPassFail)
				{
					checkList.Add(string.Format(MCResources.ResultBreakdown_File_PassPercent, PassCount,
						passPercent.ToString(), Math.Round(PassPercent, 0)));
					checkList.Add(string.Format(MCResources.ResultBreakdown_File_Fail, FailCount));
				}

				if (ReportCount > 0)
				{
					checkList.Add(string.Format(MCResources.ResultBreakdown_File_CountList, ReportCount));
				}

				if (NotRunCount > 0)
				{
					checkList.Add(string.Format(MCResources.ResultBreakdown_File_NotRun, NotRunCount));
				}

				if (ErrorCount > 0)
				{
					checkList.Add(string.Format(MCResources.ResultBreakdown_File_Errors, ErrorCount,
						((SolidColorBrush)passConverter.Convert(null, null, null, null))?.Color.ToString()));
				}

				return string.Join(", ", checkList);
			}
		}

		public int ErrorCount => Headings.Sum(x => x.ErrorChecks);

		public int NotRunCount => Headings.Sum(x => x.SkippedChecks);

		public int PassCount => Headings.Sum(x => x.PassChecks);

		public int ReportCount => Headings.Sum(x => x.CountChecks);

		public int FailCount => Headings.Sum(x => x.FailChecks);

		public int TotalCount => Headings.Sum(x => x.TotalChecks);

		/// <summary>
		/// Precedence: all checks not run, then any error, any failure, any pass, any report; when
		/// none of these match, Error is returned. An empty report has 0 == 0 and so gives NotRun.
		/// </summary>
		public SharedData.CheckResults OverallResult
		{
			get
			{
				if (NotRunCount == TotalCount)
				{
					return SharedData.CheckResults.NotRun;
				}

				if (ErrorCount > 0)
				{
					return SharedData.CheckResults.Error;
				}

				if (FailCount > 0)
				{
					return SharedData.CheckResults.Fail;
				}

				if (PassCount > 0)
				{
					return SharedData.CheckResults.Pass;
				}

				if (ReportCount > 0)
				{
					return SharedData.CheckResults.Report;
				}

				return SharedData.CheckResults.Error;
			}
		}

		#endregion

		#region Public methods

		public void SetGlobalExpansion(bool expand)
		{
			foreach (var headingVm in Headings)
			{
				headingVm.SetBranchExpandState(expand);
			}
		}

		/// <summary>
		/// Flattens every check under every heading's sections into one list.
		/// </summary>
		public List<CheckVM> GetAllChecks()
		{
			var allChecks = new List<CheckVM>();
			var secs = Headings.SelectMany(x => x.Sections);

			foreach (var sec in secs)
			{
				var allSecChecks = GetChecksFromSection(sec);
				if (allSecChecks != null && allSecChecks.Any())
				{
					allChecks.AddRange(allSecChecks);
				}
			}

			return allChecks;
		}

		/// <summary>
		/// Depth-first: the section's own checks come first, then each subsection's checks in
		/// order, recursively.
		/// </summary>
		private List<CheckVM> GetChecksFromSection(SectionVM section)
		{
			var ret =  section.Checks.ToList();

			if (section.SubSections != null && section.SubSections.Any())
			{
				foreach (var childSec in section.SubSections)
				{
					var checks = GetChecksFromSection(childSec);

					if (checks != null && checks.Any())
					{
						ret.AddRange(checks);
					}
				}
			}

			return ret;
		}

		#endregion

		/// <summary>
		/// Allowed only while _config is null, as after the reading constructor could not load the
		/// config file; the new configuration carries metadata only.
		/// </summary>
		public void SetCachedConfig(string title, DateTime date, string author, string description, string imagePath)
		{
			if (_config != null)
			{
				throw new InvalidOperationException("The config was not null.  Current config must me null to set cached value.");
			}

			_config = new ConfigurationVM
			{
				Title = title,
				Author = author,
				Description = description,
				LastUpdate = date,
				ImagePath = imagePath
			};
		}

		private void CloneStructure()
		{
			// The "<--Unused-->" heading is left out, and each clone is given the same
			// configuration.
			foreach (var heading in _config.Headings.Where(x => x.HeaderValue != "<--Unused-->"))
			{
				Headings.Add(heading.Clone(_config));
			}
		}
	}

	[System.Diagnostics.DebuggerDisplay("{Name} : {RunCheck}")]
	public class CheckVM : StructureItemBase
	{
		#region Enum

		/// <summary>
		/// Only Custom shows the filter preview, and Custom and FileName are the only types
		/// IsReporting can treat as pass/fail.
		/// </summary>
		public enum CheckTypes
		{
			//----Custom
			Custom,
			//----Model Prebuilt
			FileSize,
			UnusedElements,
			AreaSpaceSchemes,
			VolumeComputations,
			LineStyles,
			ObjectStyles,
			ProjectInformation,
			WarningCount,
			DesignOptions,
			RasterImages,
			ViewsNotOnSheets,
			ViewsWithHiddenElements,
			Worksets,
			WorksetPlacement,
			FileName,
			LinkedCad,
			PinnedLinks,
			LinkMethod,
			BrowserOrganization,
			PhaseElements,
			Keynotes,
			Legends,
			RevitVersion,
			SharedParametersFile,
			ProjectCoordinates,
			ImportedSkp,
			TenLargestFamilies
		}
		
		/// <summary>
		/// The two Fail values make a Custom check pass/fail; CountOnly and CountAndList make it a
		/// reporting check (see IsReporting).
		/// </summary>
		public enum ResultConditions
		{
			FailNoElements,
			FailMatchingElements,
			CountOnly,
			CountAndList
		}
		
		#endregion

		#region Private fields/properties

		private bool _isRequired;
		/// <summary>
		/// Set once the user accepts the long-running warning, so later ticks of this instance do
		/// not prompt again.
		/// </summary>
		private bool _warningGiven;
		private string _name;
		private string _description;
		private string _failMessage;
		private ResultConditions _cond = ResultConditions.FailMatchingElements;
		private CheckTypes _checkType;
		private IPrebuiltOptions _prebuiltOptions;

		#endregion

		/// <summary>
		/// Subscribes to the config to forward AllowRequired changes, and hooks the filter
		/// collection so each added filter gets this check as its owner. A non-empty idOverride
		/// must be Guid text, or new Guid throws a FormatException.
		/// </summary>
		public CheckVM(ConfigurationVM vm, string idOverride = "")
		{
			_config = vm;

			if (_config != null)
			{
				_config.PropertyChanged += ConfigPropChange;
			}

			CheckResult = new CheckResultVM(this);
			Filters = new ObservableCollection<FilterVM>();
			Filters.CollectionChanged += FilterChange;

			Id = string.IsNullOrEmpty(idOverride) ? Guid.NewGuid() : new Guid(idOverride);
		}

		#region Public properties

		public bool IsRequired
		{
			get
			{
				// The stored flag is kept, but it is reported only when there is no config or the
				// config allows required checks.
				return (_config == null || _config.AllowRequired) && _isRequired;
			}
			set
			{
				if (_isRequired == value)
				{
					return;
				}

				_isRequired = value;
				OnPropertyChanged("IsRequired");
				OnPropertyChanged("HeaderValue");
				IsDirty = true;
			}
		}

		public override bool IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				if (_isChecked == value)
				{
					return;
				}

				// A check counts as long-running when it is one of these three types or has a
				// Redundant filter on the Location property.
				var largeCheckTypes = new List<CheckTypes>
				{
					CheckTypes.UnusedElements,
					CheckTypes.ViewsWithHiddenElements,
					CheckTypes.TenLargestFamilies
				};

				var hasDupe = largeCheckTypes.Contains(_checkType) ||
					Filters.Any(x => x.Category == FilterVM.Categories.Redundant && x.Property == MCResources.Label_Location);

				// The prompt appears only in dialog mode, only when ticking on, and only once per
				// instance.
				if (_config != null && _config.DialogMode && value && !_warningGiven && hasDupe)
				{
					var result = AutodeskMessagebox.Show(MCResources.Application_Title_Short, 
						MCResources.Info_LongRunningCheckTitle,
						MCResources.Info_LongRunningCheck +
						string.Join("\r\n", largeCheckTypes.Select(PrebuiltCheckVM.GetTitle)) +
						"\r\n" + MCResources.LongRunningChecks_DuplicateElements,
						AutodeskMessagebox.AutodeskMessageboxImages.Warning,
						new List<AutodeskMessagebox.AutodeskMessageboxResults>
						{
							AutodeskMessagebox.AutodeskMessageboxResults.Ok,
							AutodeskMessagebox.AutodeskMessageboxResults.Cancel
						},
						AutodeskMessagebox.AutodeskMessageboxResults.None,
						AutodeskMessagebox.AutodeskMessageboxResults.None);

					if (result == AutodeskMessagebox.AutodeskMessageboxResults.Cancel)
					{
						// Cancel returns without changing the value or raising any notification.
						return;
					}
					else
					{
						_warningGiven = true;
					}
				}

				_isChecked = value;
				IsDirty = true;
				OnPropertyChanged("IsChecked");
				// RunCheck depends on IsChecked, so it is notified too.
				OnPropertyChanged("RunCheck");
			}
		}

		public override bool IsCheckedDefault
		{
			get { return _isCheckedDefault; }
			set
			{
				if (_isCheckedDefault == value)
				{
					return;
				}
				_isCheckedDefault = value;
				OnPropertyChanged("IsCheckedDefault");
				IsDirty = true;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// There is no equality check here, so assigning the same name still raises
				// notifications and marks the check dirty.
				_name = value;
				OnPropertyChanged("Name");
				OnPropertyChanged("HeaderValue");
				IsDirty = true;
			}
		}

		public override string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
				OnPropertyChanged("Description");
				IsDirty = true;
			}
		}

		public CheckTypes CheckType
		{
			get
			{
				return _checkType;
			}
			set
			{
				if (_checkType == value)
				{
					return;
				}
				_checkType = value;
				OnPropertyChanged("CheckType");
				IsDirty = true;
			}
		}

		public ResultConditions ResultCondition
		{
			get
			{
				return _cond;
			}
			set
			{
				if (_cond == value)
				{
					return;
				}

				_cond = value;
				OnPropertyChanged("ResultCondition");
				OnPropertyChanged("ResultConditionString");
				OnPropertyChanged("ShowFailureMessage");
				IsDirty = true;
			}
		}

		public string ResultConditionString
		{
			get
			{
				return GetFailConditionDisplay(_cond);
			}
			set
			{
				// Text is mapped back to the enum by matching display strings. When nothing
				// matches, FirstOrDefault gives default(ResultConditions), which is
				// FailNoElements.
				if (GetFailConditionDisplay(_cond) == value)
				{
					return;
				}

				ResultCondition = ((ResultConditions[])Enum.GetValues(typeof(ResultConditions)))
					.FirstOrDefault(x => GetFailConditionDisplay(x) == value);
			}
		}

		public string FailureMessage
		{
			get
			{
				return _failMessage;
			}
			set
			{
				if (_failMessage == value)
				{
					return;
				}

				_failMessage = value;
				OnPropertyChanged("FailureMessage");
				IsDirty = true;
			}
		}

		public IPrebuiltOptions PrebuiltOptions
		{
			get
			{
				return _prebuiltOptions;
			}
			set
			{
				// The comparison is by reference, so an equal but distinct options object still
				// replaces the old one; this setter does not mark the check dirty.
				if (ReferenceEquals(_prebuiltOptions, value))
				{
					return;
				}

				_prebuiltOptions = value;
				OnPropertyChanged("PrebuiltOptions");
			}
		}

		#endregion

		#region Public properties

		public SectionVM ParentSection { get; set; }
		public ObservableCollection<FilterVM> Filters { get; set; }
		public CheckResultVM CheckResult { get; set; }

		#endregion

		#region Overriden properties

		/// <summary>
		/// Each check counts as one in the total, and each bucket is 1 or 0. SkippedChecks depends
		/// on CheckWasRun, not on Result.
		/// </summary>
		public override int TotalChecks => 1;
		public override int PassChecks => CheckResult.Result == SharedData.CheckResults.Pass ? 1 : 0;
		public override int FailChecks => CheckResult.Result == SharedData.CheckResults.Fail ? 1 : 0;
		public override int CountChecks => CheckResult.Result == SharedData.CheckResults.Report ? 1 : 0;
		public override int SkippedChecks => !CheckResult.CheckWasRun ? 1 : 0;
		public override int ErrorChecks => CheckResult.Result == SharedData.CheckResults.Error ? 1 : 0;
		
		#endregion

		#region Custom read-only properties

		public bool AllowRequired => _config.AllowRequired;

		/// <summary>
		/// Requires both this check's tick and an enabled chain of parent sections.
		/// </summary>
		public bool RunCheck => IsBranchEnabled && IsChecked;

		public bool HasField => Filters.FirstOrDefault(x => x.FieldIsUserDefined) != null;

		public List<FilterVM> UserDefinedFilters => Filters.Where(x => x.FieldIsUserDefined).ToList();

		public List<string> ResultConditionOptions
		{
			get
			{
				var ret = ((ResultConditions[])Enum.GetValues(typeof(ResultConditions)))
					.Select(GetFailConditionDisplay).ToList();

				return ret;
			}
		}

		public string GroupingPreview
		{
			get
			{
				var preview = string.Empty;
				var grps = GetFilterGroupings();

				foreach (var grp in grps)
				{
					if (!string.IsNullOrEmpty(preview))
					{
						// Groups are joined by the bold Or label; two groups A and B give "A
						// <Bold>Or</Bold> B" with the localized label.
						preview += "  <Bold>" + MCResources.Label_Condition_Or + "</Bold> ";
					}
					preview += grp.Display;
				}

				return preview;
			}
		}

		public List<FilterGrouping> FilterGroupings
		{
			get
			{
				return GetFilterGroupings();
			}
		}

		public bool IsBranchEnabled
		{
			get
			{
				// Recurses up through the sections, so a check without a parent section is never
				// enabled.
				return ParentSection != null && ParentSection.IsChecked && ParentSection.IsBranchEnabled;
			}
		}

		public bool IsBranchEnabledDefault
		{
			get
			{
				return ParentSection != null && ParentSection.IsCheckedDefault && ParentSection.IsBranchEnabledDefault;
			}
		}

		public bool ShowFailureMessage
		{
			get
			{
				return CheckType == CheckTypes.FileName || (CheckType == CheckTypes.Custom &&
					(ResultCondition == ResultConditions.FailMatchingElements || ResultCondition == ResultConditions.FailNoElements));
			}
		}

		public bool ShowFilterPreview => CheckType == CheckTypes.Custom;

		/// <summary>
		/// " - " plus the Required or Optional label is appended only when the config allows
		/// required checks.
		/// </summary>
		public override string HeaderValue =>
			Name + ((_config != null && _config.AllowRequired)
				? (IsRequired ? " - " + MCResources.Label_Required : " - " + MCResources.Label_Optional)
				: string.Empty);

		public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

		public bool IsReporting
		{
			get
			{
				// A Custom check is reporting only for the two Count conditions, FileName is
				// always pass/fail, and every other prebuilt type is reporting. An undefined
				// condition value throws.
				switch (_checkType)
				{
					case CheckTypes.Custom:
						switch (_cond)
						{
							case ResultConditions.FailMatchingElements:
							case ResultConditions.FailNoElements:
								return false;
							case ResultConditions.CountOnly:
							case ResultConditions.CountAndList:
								return true;
							default:
								throw new ArgumentOutOfRangeException();
						}
					case CheckTypes.FileName:
						return false;
					default:
						return true;
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// ParentSection is copied as the same reference, while PrebuiltOptions, the result and the
		/// filters are cloned. Adding the filters runs FilterChange, which points each one at the
		/// new check and marks it dirty.
		/// </summary>
		public CheckVM Clone(ConfigurationVM cfg, bool newId = true)
		{
			var newCheck = new CheckVM(cfg, newId ? string.Empty : Id.ToString())
			{
				IsRequired = IsRequired,
				IsChecked = IsChecked,
				Name = Name,
				Description = Description,
				ResultCondition = ResultCondition,
				FailureMessage = FailureMessage,
				ParentSection = ParentSection,
				CheckType = CheckType,
				PrebuiltOptions = PrebuiltOptions?.Clone()
			};

			// Replaces the result made in the constructor with a clone bound to the new check.
			newCheck.CheckResult = CheckResult.Clone(newCheck);

			foreach (var fltr in Filters)
			{
				newCheck.Filters.Add(fltr.Clone(newId));
			}

			return newCheck;
		}

		/// <summary>
		/// The caller must not move the first filter up or the last one down, or Move gets an
		/// out-of-range index. Move raises CollectionChanged, so FilterChange also runs before the
		/// loop below.
		/// </summary>
		public void MoveFilter(FilterVM flt, bool moveUp)
		{
			var index = Filters.IndexOf(flt);
			if (moveUp)
			{
				Filters.Move(index, index - 1);
			}
			else
			{
				Filters.Move(index, index + 1);
			}

			foreach (var filter in Filters)
			{
				filter.NotifyOrderChanged();
			}

			IsDirty = true;
		}

		/// <summary>
		/// Raises only the notification; both values are recomputed from ParentSection when read.
		/// </summary>
		public void SendBranchEnabledChange(bool sendDefault)
		{
			if (sendDefault)
			{
				OnPropertyChanged("IsBranchEnabledDefault");
			}
			else
			{
				OnPropertyChanged("IsBranchEnabled");
			}
		}

		public void Clean()
		{
			IsDirty = false;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Splits the filter list at each Or into OR groups whose sub-groups are AND or Exclude
		/// runs, and sets each filter's IndentLevel. Example: A(And), B(And), C(Or), D(And) gives A
		/// indent 0 and B indent 1; C closes [A,B] into the first OR group and starts a new run at
		/// indent 0; D gets indent 1. The result is two OR groups, {[A,B]} and {[C,D]}.
		/// </summary>
		private List<FilterGrouping> GetFilterGroupings()
		{
			var fltrs = new List<FilterGrouping>();
			var orGrp = new FilterGrouping(FilterVM.Operators.Or);
			var andGrp = new FilterGrouping(FilterVM.Operators.And);

			foreach (var flt in Filters)
			{
				//AND grouping
				if (flt.Operator == FilterVM.Operators.And)
				{
					// The indent is taken from the first filter of the run plus one, so the second
					// and later And filters share the same indent.
					flt.IndentLevel = andGrp.Filters.Any() ? andGrp.Filters[0].IndentLevel + 1 : 0;
					andGrp.Filters.Add(flt);
					continue;
				}

				//Exclude grouping
				if (flt.Operator == FilterVM.Operators.Exclude)
				{
					// An Exclude closes the current run into the OR group and starts an Exclude
					// group. And filters that follow are appended to this Exclude group.
					if (andGrp.Filters.Count > 0)
					{
						orGrp.SubGroups.Add(andGrp);
						andGrp = new FilterGrouping(FilterVM.Operators.Exclude);
					}
					
					flt.IndentLevel = 1;
					andGrp.Filters.Add(flt);
					continue;
				}

				// Filters with any operator other than And, Exclude or Or are left out of every
				// group.
				if (flt.Operator != FilterVM.Operators.Or)
				{
					continue;
				}

				//OR grouping
				if (andGrp.Filters.Count > 0)
				{
					orGrp.SubGroups.Add(andGrp);
					andGrp = new FilterGrouping(FilterVM.Operators.And);
				}

				fltrs.Add(orGrp);
				
				orGrp = new FilterGrouping(FilterVM.Operators.Or);

				flt.IndentLevel = 0;
				andGrp.Filters.Add(flt);
			}

			// The last open run still has to be attached to the current OR group.
			if (andGrp.Filters.Count > 0)
			{
				orGrp.SubGroups.Add(andGrp);
			}

			if (!fltrs.Contains(orGrp))
			{
				fltrs.Add(orGrp);
			}

			return fltrs;
		}

		/// <summary>
		/// Forwards the config's AllowRequired change so bindings on this check refresh.
		/// </summary>
		private void ConfigPropChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "AllowRequired")
			{
				OnPropertyChanged("AllowRequired");
			}
		}

		/// <summary>
		/// Marks the check dirty and refreshes every filter's operator visibility and order. New
		/// filters get this check as owner and are hooked; removed ones are unhooked. The grouping
		/// views are then renewed.
		/// </summary>
		void FilterChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			IsDirty = true;
			foreach (var flt in Filters)
			{
				flt.OnPropertyChanged("ShowOperator");
				flt.NotifyOrderChanged();
			}

			if (e.NewItems != null)
			{
				foreach (var item in e.NewItems)
				{
					var flt = item as FilterVM;
					if (flt != null)
					{
						flt.Check = this;
						flt.PropertyChanged += FilterPropChange;
					}
				}
			}

			if (e.OldItems != null)
			{
				foreach (var item in e.OldItems)
				{
					var flt = item as FilterVM;
					if (flt != null)
					{
						flt.PropertyChanged -= FilterPropChange;
					}
				}
			}
			OnPropertyChanged("GroupingPreview");
			OnPropertyChanged("FilterGroupings");
		}

		/// <summary>
		/// Any filter edit can change the groupings, so both are re-notified and the check is
		/// marked dirty.
		/// </summary>
		private void FilterPropChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnPropertyChanged("GroupingPreview");
			OnPropertyChanged("FilterGroupings");
			IsDirty = true;
		}

		private string GetFailConditionDisplay(ResultConditions cond)
		{
			switch (cond)
			{
				case ResultConditions.FailMatchingElements:
					return MCResources.Label_FailCondition_ReportMatching;
				case ResultConditions.FailNoElements:
					return MCResources.Label_FailCondition_NoElements;
				case ResultConditions.CountOnly:
					return MCResources.Label_FailCondition_CountOnly;
				case ResultConditions.CountAndList:
					return MCResources.Label_FailCondition_CountAndList;
				// Any value outside the four conditions displays as an empty string.
				default:
					return string.Empty;
			}
		}

		#endregion

		/// <summary>
		/// Re-raises the properties that read _config.AllowRequired.
		/// </summary>
		protected override void ConfigChanged()
		{
			base.ConfigChanged();

			OnPropertyChanged("IsRequired");
			OnPropertyChanged("AllowRequired");
			OnPropertyChanged("HeaderValue");
		}
	}
}
