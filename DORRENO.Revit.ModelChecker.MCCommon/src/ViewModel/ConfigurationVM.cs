/*
 * Holds one model-checker configuration as an editable tree of headings, sections, checks and
 * filters, and converts it to and from XML. The path constructor reads the XML from a local file
 * or an http(s) address, and SetFromXml builds the tree through CreateChildStructure, CreateCheck
 * and CreateFilter. CommonInitialization then makes sure the marker heading and section for
 * unplaced checks exist, and clears every dirty flag that loading raised. Property setters and
 * heading-collection changes set Dirty, and Save writes the tree back through GetXml and the
 * CreateXml helpers before cleaning again. A separate run-state document stores each item's
 * checked, expanded and user filter values by ID. GetFlattenedStructure gives the item order used
 * for run state, search and dirty tracking.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using BIT.GraphicElements;
using JetBrains.Annotations;
using Lumberjack;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.PrebuiltConfig;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel {
    /// <summary>
    /// View model for a whole configuration; the debugger shows its source path. Every constructor
    /// ends in CommonInitialization, so a finished instance has the unused heading and section and
    /// starts clean, unless the path constructor returned early on a read error.
    /// </summary>
    [DebuggerDisplay("Path: {FilePath}")]
    public class ConfigurationVM : NotifyBase {
        #region FIELDS
        /// <summary>
        /// Tag passed with every log line written by this class, so its entries can be picked out
        /// of the shared log.
        /// </summary>
        private const string _modCode            = "Cfg";
        private              string _name           = string.Empty;
        private              string _filePath;
        private              string _imagePath      = string.Empty;
        private              ImageSource _image;
        /// <summary>
        /// Starts true, so a configuration whose XML has no AllowRequired attribute lets users
        /// choose checks.
        /// </summary>
        private              bool _allowRequired    = true;
        /// <summary>
        /// Holds the error from the last failed read or parse; it stays null on success, and the
        /// constructors test it to decide whether HasRead becomes true.
        /// </summary>
        private Exception     _readExeption       ;
        private              bool _hasLoadedData ;
        private string _author;
        private string _description;

        private readonly ObservableCollection<HeadingVM> _headings = new ObservableCollection<HeadingVM>();
        /// <summary>
        /// Built lazily by HeadingsView on first access rather than here.
        /// </summary>
        private          CollectionViewSource            _headingView;

        private string          _search;

        #endregion


        #region CONSTRUCTORS
        /// <summary>
        /// Creates a new instance of ConfigurationVM with data from the specified file
        /// </summary>
        /// <param name="filePath">The file path of the xml document to build the ViewModel from</param>
        public ConfigurationVM([CanBeNull]string filePath) {
            // Null or empty path gives a new, empty configuration that counts as read; anything
            // else must carry an .xml extension, compared without regard to case.
            SharedData.Log.AddLine($"Initializing Config with path: {filePath}", _modCode);
            if(string.IsNullOrEmpty(filePath)) {
                HasRead         = true;
                ReadException   = null;
                _filePath       = string.Empty;
            } else {
                string ext = Path.GetExtension(filePath);
                // A path with another extension stops here without reading, so HasRead is false
                // and CommonInitialization is not run for this instance.
                if(ext?.ToLower() != ".xml") {
                    HasRead       = false;
                    ReadException = new Exception(MCResources.Warning_UnsupportedFile);
                    SharedData.Log.AddLine("Unsupported file type, returning error", _modCode);
                    return;
                }

                SharedData.Log.AddLine("Attempting File Read", _modCode);
                _filePath              = filePath;
                string contents        = string.Empty;
                
                // Any path starting with "http" (so https too) is downloaded; other paths are read
                // from disk. A local path that does not exist leaves contents empty, and LoadXml
                // on an empty string then throws, so the parse error is what ends up in
                // ReadException.
                if (_filePath.ToLower().StartsWith("http")) {
                    try {
                        SharedData.Log.AddLine("Attempting HTTP download of contents", _modCode);
                        using (WebClient client = new WebClient()) {
                            // OpenRead returning null is turned into an exception so it goes
                            // through the same catch and is stored as ReadException.
                            contents = new StreamReader(client.OpenRead(_filePath) ?? throw new InvalidOperationException("Could not read stream on null file path")).ReadToEnd();
                        }

                        SharedData.Log.AddLine("File Contents read successfully", _modCode);
                    }
                    catch(Exception ex) {
                        SharedData.Log.AddLine($"Failed to read file contents:\r\n{ex}", _modCode);
                        ReadException = ex;
                        HasRead       = false;
                        return;
                    }
                } else if(File.Exists(_filePath)) {
                    SharedData.Log.AddLine("Local file exists, attempting to read contents", _modCode);
                    try {
                        contents = File.ReadAllText(_filePath);
                    }
                    catch(Exception ex) {
                        SharedData.Log.AddLine($"Failed to read contents:\r\n{ex}", _modCode);
                        ReadException = ex;
                        HasRead       = false;
                        return;
                    }
                    SharedData.Log.AddLine("File read successfully", _modCode);

                }


                SharedData.Log.AddLine("Attempting to parse file contents into xml document", _modCode);
                XmlDocument xDoc = new XmlDocument();
                // Any parse failure records the exception and returns before SetFromXml and
                // CommonInitialization run.
                try { xDoc.LoadXml(contents); } catch(Exception ex) {
                    SharedData.Log.AddLine($"Exception parsing xml:\r\n{ex}", _modCode);
                    HasRead       = false;
                    ReadException = ex;
                    return;
                }
                
                if (ReadException is null) {
                    // SetFromXml catches its own errors and records them in ReadException and
                    // HasRead instead of throwing.
                    SetFromXml(xDoc);
                }

                // The file's last write time is used only when the XML had no LastModified
                // attribute and the source is a local file; downloaded files keep
                // DateTime.MinValue.
                if(IsDefaultDate && !_filePath.ToLower().StartsWith("http")) {
                    FileInfo info = new FileInfo(filePath);
                    LastUpdate    = info.LastWriteTime;
                }
            }
            
            // SetFromXml may already have set ReadException, in which case HasRead stays false
            // even though the tree was partly built.
            if ( ReadException is null ) { HasRead = true; }
            // Must run after SetFromXml: the setters used while loading (Title, Author, ImagePath
            // and so on) all set Dirty, and CleanAll in here clears those flags again.
            CommonInitialization();
            SharedData.Log.AddLine("Initialization Complete", _modCode);
        }


        /// <summary>
        /// Builds from an XML document already in memory, such as a downloaded or bundled one;
        /// FilePath is not set here.
        /// </summary>
        public ConfigurationVM(XmlDocument xDoc) {
            SharedData.Log.AddLine($"Initializing config from xml document", _modCode);
            SetFromXml(xDoc);
            if ( ReadException is null ) { HasRead = true; }
            CommonInitialization();
            SharedData.Log.AddLine("Initialization Complete", _modCode);
        }

        /// <summary>
        /// Gives an empty configuration holding only the unused heading and section; HasRead keeps
        /// its default of false.
        /// </summary>
        public ConfigurationVM() {
            CommonInitialization();
        }


        /// <summary>
        /// The unused section is created first, and the change handler attached after it, so
        /// creating it does not count as an edit; CleanAll then resets every flag that loading set.
        /// </summary>
        private void CommonInitialization() {
            _ = GetUnusedSection();
            _headings.CollectionChanged += _headings_CollectionChanged;
            CleanAll();
        }

        /// <summary>
        /// Adding or removing a whole heading marks the configuration dirty; edits inside a heading
        /// are tracked by the heading's own IsDirty, which AreAnyDirty checks.
        /// </summary>
        private void _headings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            Dirty = true;
        }
        #endregion


        #region NOTIFY PROPERTIES
        /// <summary>
        /// The path where this configurations xml is stored
        /// </summary>
        [NotNull]
        public string FilePath {
            get => _filePath;
            // Equal values return early, so listeners see no change event; both display properties
            // are raised because they are computed from _filePath.
            set {
                if(_filePath == value) { return; }
                _filePath = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FileDisplay));
                OnPropertyChanged(nameof(FileDisplayWithTemplateCheck));
            }
        }

        /// <summary> File path to display for user</summary>
        public string FileDisplay => string.IsNullOrEmpty(_filePath) ? MCResources.DefaultText_UnsavedConfig : _filePath;

        /// <summary> File path to display for user, will replace a value stored in the template folder with Unsaved Text</summary>
        public string FileDisplayWithTemplateCheck
            => (string.IsNullOrEmpty(_filePath) || SharedData.IsPathInTemplateFolder(_filePath) || _filePath.ToLower().StartsWith("http")) 
                   ? MCResources.DefaultText_UnsavedConfig : _filePath;

        /// <summary>
        /// The title of this configuration
        /// </summary>
        public string Title {
            get => _name;
            // Same pattern for the text properties below: equal values return early, and a real
            // change raises the notification and sets Dirty.
            set {
                if(_name == value) { return; }
                _name = value;
                OnPropertyChanged();
                Dirty = true;
            }
        }

        /// <summary>
        /// An author for this configuration
        /// </summary>
        public string Author {
            get => _author;
            set {
                if(_author == value) { return; }
                _author = value;
                OnPropertyChanged();
                Dirty = true;
            }
        }

        /// <summary>
        /// A description of this configuration
        /// </summary>
        public string Description {
            get => _description;
            set {
                if(_description == value) { return; }
                _description = value;
                OnPropertyChanged();
                Dirty = true;
            }
        }

        /// <summary>
        /// The path where the image displayed on the expander is located 
        /// </summary>
        public string ImagePath {
            get => _imagePath;
            // Changing the path reloads MainImage at once through LoadImage; a failed load leaves
            // MainImage null rather than throwing.
            set {
                if(_imagePath == value) { return; }
                _imagePath = value;
                OnPropertyChanged();
                Dirty      = true;
                UpdateMainImage();
            }
        }

        // apart from the setter, so that the (WPF) image types only load when there is an image
        private void UpdateMainImage() => MainImage = LoadImage(_imagePath);
        
        /// <summary>
        /// Holds the image loaded from ImagePath; setting it does not mark the configuration dirty,
        /// since only the path is saved.
        /// </summary>
        public ImageSource MainImage {
            get => _image;
            set {
                if(value == _image) { return; }
                _image = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A value specifying if the user is able to choose or remove checks from within this configuration
        /// </summary>
        public bool AllowRequired {
            get => _allowRequired;
            // DisallowRequired is raised too because it is derived from the same field.
            set {
                if(_allowRequired == value) { return; }
                _allowRequired = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisallowRequired));
                Dirty = true;
            }
        }

        /// <summary>
        /// Convenience wrapper for setting AllowRequired
        /// </summary>
        public bool DisallowRequired {
            // Inverse view of AllowRequired for bindings that need the negated flag.
            get => !_allowRequired;
            set {
                // When _allowRequired differs from value, DisallowRequired already equals value,
                // so nothing changes; otherwise AllowRequired is set to the inverse and does the
                // notifying and the dirty flag.
                if(_allowRequired != value) { return; }
                AllowRequired = !value;
            }
        }

        /// <summary>
        /// The collection of headings within this configuration
        /// </summary>
        public ObservableCollection<HeadingVM> Headings { get => _headings; }

        /// <summary>
        /// Created on first read so that the collection view belongs to whoever shows it first;
        /// later reads return the same view.
        /// </summary>
        public ICollectionView HeadingsView { get {
            // the view is made when a window first shows it
            if (_headingView == null) {
            _headingView        = new CollectionViewSource { Source = _headings };
            // The filter hides the marker heading for unplaced checks, so bound views show only
            // real headings while Headings still contains it.
            _headingView.Filter += (source, args) => args.Accepted  = args.Item is HeadingVM heading && heading.HeaderValue != "<--Unused-->";
            }
            return _headingView.View; } }

        /// <summary>
        /// Specifies wheter or not the XML has been successfully read
        /// </summary>
        public bool HasRead {
            // Raises a notification on every set, even when the value is unchanged.
            get => _hasLoadedData;
            set {
                _hasLoadedData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The exception caught when trying to read, if HasRead is false
        /// </summary>
        public Exception ReadException {
            get => _readExeption;
            set {
                _readExeption = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies if the z=user interface is in a window or the main area
        /// </summary>
        public           bool   DialogMode { get; set; }
        /// <summary>
        /// Specifies if the configuration has unsaved changes
        /// </summary>
        public           bool   Dirty      { get; private set; }

        /// <summary>
        /// The currently selected object displayed in the properties viewer
        /// </summary>
        public StructureItemBase SelectedObject => Headings.Select(x => x.GetSelectedItem()).FirstOrDefault(x => x != null);

        /// <summary>
        /// The time the configuration xml was last modified
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Specifies if the update date is an uninitialized value
        /// </summary>
        public bool IsDefaultDate => LastUpdate == DateTime.MinValue;

        /// <summary>
        /// The update date converted to a string that will not display if the update date is an uninitialized value
        /// </summary>
        public string UpdateDisplay => IsDefaultDate ? MCResources.Label_UnknownLastUpdateDate : LastUpdate.ToString("D");

        /// <summary>
        /// A section that holds all checks that have not been included in the structure
        /// </summary>
        public SectionVM UnusedSection => GetUnusedSection();

        /// <summary>
        /// The search string when filtering results
        /// </summary>
        public string Search {
            get => _search;
            set {
                if(_search == value) { return; }
                _search = value;
                OnPropertyChanged();
                // SearchResults and ShowSearch are computed from Search, so both are raised
                // together.
                OnPropertyChanged(nameof(SearchResults));
                OnPropertyChanged(nameof(ShowSearch));
            }
        }
        public bool ShowSearch => !string.IsNullOrEmpty(Search);
        /// <summary>
        /// Rebuilt on every read: the whole flattened tree is filtered through MatchesFilter, so an
        /// empty search lists every item except the unused marker items.
        /// </summary>
        public List<StructureItemBase> SearchResults => GetFlattenedStructure()
                                                       .Where(x => MatchesFilter(x, _search)).ToList();

        /// <summary>
        /// Set true at the start of SetFromXml and made false when any heading, section, check or
        /// filter in the file has no ID attribute.
        /// </summary>
        public         bool FileFormatIsCurrent { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Checks if this object or any sub object has unsaved changes
        /// </summary>
        /// <returns>true if there are unsaved changes, false if not</returns>
        public bool AreAnyDirty() {
            // The configuration's own flag covers top-level fields and heading additions or
            // removals; the per-item flags cover edits inside the tree.
            if(Dirty) { return true; }

            return GetFlattenedStructure().Any(x => {
                if(x is HeadingVM h && h.IsDirty)   { return true; }
                if(x is SectionVM s && s.IsDirty)   { return true; }
                if(x is CheckVM    c && c.IsDirty) { return true; }

                return false;
            });
        }

        /// <summary>
        /// Marks all objects as clean and resets this objects dirty status
        /// </summary>
        public void CleanAll() {
            Dirty = false;
            // Each heading, section and check in the flattened tree is cleaned, so AreAnyDirty
            // returns false straight afterwards.
            foreach(StructureItemBase item in GetFlattenedStructure()) {
                switch(item) {
                    case HeadingVM     heading: heading.Clean();   break;
                    case SectionVM     section: section.Clean();   break;
                    case CheckVM       check:   check.Clean();     break;
                }
            }
        }

        /// <summary>
        /// Saves to the current xml path, or if specified, a different one
        /// </summary>
        /// <param name="exc">An output parameter that specifies any exception caught</param>
        /// <param name="filePath">An optional parameter for saving to a different file location</param>
        /// <returns>true if save was successful, false if not</returns>
        public bool Save(out Exception exc, string filePath = "") {
            
            // An empty filePath saves to the current FilePath; a non-empty one saves there and
            // makes it the new FilePath only if the write succeeds.
            exc                 = null;
            string pathToUse    = string.IsNullOrEmpty(filePath) ? FilePath : filePath;
            // Stamped before the write, so GetXml records this time as LastModified; the stamp
            // stays even when the write fails.
            LastUpdate          = DateTime.Now;

            if (!SaveToPath(out exc, pathToUse)) { return false; }

            if(!string.IsNullOrEmpty(filePath)) {
                // The field is set directly and the same three notifications as the FilePath
                // setter are raised by hand.
                _filePath      = filePath;
                OnPropertyChanged(nameof(FilePath));
                OnPropertyChanged(nameof(FileDisplay));
                OnPropertyChanged(nameof(FileDisplayWithTemplateCheck));
            }

            // Only a successful save clears the dirty flags; on failure they stay set so the user
            // can still be warned.
            CleanAll();
            return true;
        }

        /// <summary>
        /// Retrieves a heading from headings
        /// </summary>
        /// <param name="hText">The text to use to find a heading</param>
        /// <returns>The found heading or null if not found</returns>
        public HeadingVM GetHeading(string hText) => Headings.FirstOrDefault(h => h.HeaderValue == hText);

        /// <summary>
        /// Adds a heading to the Headings collection and notifies listeners
        /// </summary>
        /// <param name="h">The heading to add</param>
        public void AddHeading(HeadingVM h) {
            _headings.Add(h);
            // The collection raises its own change event, which sets Dirty; this extra
            // notification refreshes bindings to the Headings property itself.
            OnPropertyChanged(nameof(Headings));
        }

        /// <summary>
        /// Globally toggles the expansion state of all headings and sections
        /// </summary>
        public void SetGlobalExpansion(bool expand) {
            // Each heading applies the state to its own branch; the hidden unused heading is
            // included.
            foreach (HeadingVM heading in Headings) {
                heading.SetBranchExpandState(expand);
            }
        }

        /// <summary>
        /// Adds a check to the unused section
        /// </summary>
        /// <param name="check">The check to add</param>
        public void AddCheckToUnused(CheckVM check) => GetUnusedSection().AddCheck(check);

        /// <summary>
        /// Checks for dirty objects and asks the user if they would like to save and/or close the config
        /// </summary>
        /// <param name="needsSave">If true, they have asked to save before continuing</param>
        /// <returns>the true if there are no dirty objects, true if they do not wish to save, false if they have cancelled</returns>
        public bool CheckDirty(out bool needsSave) {
            needsSave = false;
            // Nothing dirty means no prompt: the caller may go on and needsSave stays false.
            if (!AreAnyDirty()) { return true; }

            string msgText = MCResources.Warning_UnsavedChangesText;
            var dlgResult = AutodeskMessagebox.Show(
                                                    MCResources.Application_Title_Short,
                                                    MCResources.Warning_UnsavedChangesTitle,
                                                    msgText,
                                                    AutodeskMessagebox.AutodeskMessageboxImages.Info,
                                                    new List<AutodeskMessagebox.AutodeskMessageboxResults> {
                                                        AutodeskMessagebox.AutodeskMessageboxResults.Yes,
                                                        AutodeskMessagebox.AutodeskMessageboxResults.No,
                                                        AutodeskMessagebox.AutodeskMessageboxResults.Cancel
                                                    }
                                                    );
            // Yes means go on after saving, No means go on without saving, and Cancel or any other
            // result (such as the dialog being closed) means stop, with needsSave left false.
            switch (dlgResult) {
                case AutodeskMessagebox.AutodeskMessageboxResults.Yes:
                    needsSave = true;
                    return true;
                case AutodeskMessagebox.AutodeskMessageboxResults.No:
                    return true;
                case AutodeskMessagebox.AutodeskMessageboxResults.Cancel:
                    return false;
                default:
                    return false;
            }
        }
        #endregion


        #region RUN-STATE MANAGEMENT
        /// <summary>
        /// Gets all checked states of this configuration
        /// </summary>
        public XmlDocument GetRunStateDocument() {
            SharedData.Log.AddLine("Creating Run State XML Document", _modCode);
            XmlDocument xDoc = new XmlDocument();

            XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xDoc.AppendChild(xDec);

            SharedData.Log.AddLine("Creating Root Node", _modCode);
            XmlNode root = xDoc.CreateElement("MCRunState");
            
            // One StructureItem element per item in flattened order, the unused marker items
            // included; the ID attribute is what SetRunStateFromXml matches on.
            foreach(StructureItemBase item in GetFlattenedStructure()) {
                XmlElement ItemElement  = xDoc.CreateElement("StructureItem");
                
                XmlAttribute idAttr     = xDoc.CreateAttribute("ID");
                idAttr.Value            = item.Id.ToString();
                ItemElement.Attributes.Append(idAttr);
                
                XmlAttribute checkedAttr = xDoc.CreateAttribute("IsChecked");
                // Values are written with bool.ToString ("True"/"False"), which bool.TryParse
                // reads back.
                checkedAttr.Value        = item.IsChecked.ToString();
                ItemElement.Attributes.Append(checkedAttr);

                XmlAttribute expandedAttr = xDoc.CreateAttribute("IsExpanded");
                expandedAttr.Value        = item.IsExpanded.ToString();
                ItemElement.Attributes.Append(expandedAttr);

                if(item is CheckVM check) {
                    // Only checks with a user field write Filter children, and only their
                    // user-defined filters, each as an ID and its current Value; every item,
                    // whatever its type, still gets its StructureItem element.
                    if(check.HasField) {
                        foreach(FilterVM filter in check.UserDefinedFilters) {
                            var filterElement = xDoc.CreateElement("Filter");
                            var filterIdAttr  = xDoc.CreateAttribute("ID");
                            filterIdAttr.Value = filter.Id.ToString();
                            filterElement.Attributes.Append(filterIdAttr);

                            var filterValueAttr  = xDoc.CreateAttribute("Value");
                            filterValueAttr.Value = filter.Value;
                            filterElement.Attributes.Append(filterValueAttr);
                            
                            ItemElement.AppendChild(filterElement);
                        }

                        root.AppendChild(ItemElement);
                    } else {
                        root.AppendChild(ItemElement);
                    }
                } else {
                    root.AppendChild(ItemElement);
                }
                
            }
            xDoc.AppendChild(root);
            return xDoc;
        }

        /// <summary>
        /// Sets the checked states of the configuration
        /// </summary>
        /// <param name="xDoc">The xml document to set the states from</param>
        public void SetRunStateFromXml(XmlDocument xDoc) {
            Dictionary<string, XmlNode> Lookup = new Dictionary<string, XmlNode>();

            // Builds an ID lookup over every StructureItem in the document; elements without an ID
            // are skipped, and for a repeated ID the first element wins.
            foreach (XmlNode node in xDoc.GetElementsByTagName("StructureItem")) {
                string idVal = node.Attributes?["ID"]?.Value;
                if(string.IsNullOrEmpty(idVal) || Lookup.ContainsKey(idVal)) { continue; }
                Lookup.Add(idVal, node);
            }

            foreach(StructureItemBase item in GetFlattenedStructure()) {
                if(Lookup.ContainsKey(item.Id.ToString())) {
                    // A missing or unreadable IsChecked falls back to the item's default; a
                    // missing or unreadable IsExpanded falls back to expanded for headings and
                    // collapsed for everything else.
                    item.IsChecked  = bool.TryParse(Lookup[item.Id.ToString()].Attributes?["IsChecked"]?.Value,  out bool isChecked)  ? isChecked  : item.IsCheckedDefault;
                    item.IsExpanded = bool.TryParse(Lookup[item.Id.ToString()].Attributes?["IsExpanded"]?.Value, out bool isExpanded) ? isExpanded : item is HeadingVM;

                    if(item is CheckVM check) {
                        // Child Filter elements are matched to the check's user-defined filters by
                        // ID; elements with no matching filter are ignored, and the filter keeps
                        // its current value.
                        foreach(XmlNode filterNode in Lookup[item.Id.ToString()].ChildNodes) {
                            var id    = filterNode.Attributes?["ID"]?.Value;
                            var value = filterNode.Attributes?["Value"]?.Value;

                            FilterVM flt = check.UserDefinedFilters.FirstOrDefault(x => x.Id.ToString() == id);
                            if(flt == null) { continue; }

                            if(flt.FieldIsCheckbox) {
                                // Checkbox fields accept only a parsable boolean and store it
                                // re-serialized, so "true" from the file becomes "True".
                                if(bool.TryParse(value, out bool boolVal)) {
                                    flt.Value = boolVal.ToString();
                                }
                            } else {
                                // Other fields take the stored text only if it passes the filter's
                                // validation; otherwise the filter keeps its current value.
                                if(IsValidFilterValue(flt, value)) {
                                    flt.Value = value;
                                }
                            }
                        }
                    }
                    
                } else {
                    // Items not in the run-state document get their default checked state, while
                    // their expansion state is left unchanged.
                    item.IsChecked = item.IsCheckedDefault;
                }
            }
        }

        // the (WPF) validation rule is only loaded when a typed value is read
        private static bool IsValidFilterValue(FilterVM flt, string value) {
            // The validator is bound to this filter and run with the invariant culture, so whether
            // a stored number is accepted does not depend on the user's locale settings.
            Validator v = new Validator{MyFilter = flt};
            return v.Validate(value, System.Globalization.CultureInfo.InvariantCulture).IsValid;
        }

        /// <summary>
        /// Call after the selection changes inside any heading; SelectedObject is computed and has
        /// no setter that could raise this itself.
        /// </summary>
        public void NotifySelectionChanged() => OnPropertyChanged(nameof(SelectedObject));
        #endregion
        
        #region XML CONVERSION
        /// <summary>
        /// Constructs this configuration from an xml document
        /// </summary>
        /// <param name="xDoc">The xml document to use to contruct this configuration from</param>
        private void SetFromXml(XmlDocument xDoc) {
            // Starts as current; any element without an ID attribute below clears the flag.
            FileFormatIsCurrent = true;
            try {            
                SharedData.Log.AddLine("Setting data from xml document, checking root and attributes", _modCode);
                // The root is taken as the document's last child, which follows the XML
                // declaration in files written by GetXml.
                XmlNode xRoot = xDoc.LastChild;
                // bool.Parse throws on text that is not a boolean, which the catch below turns
                // into ReadException; "True" and "False" as written by GetXml parse in any letter
                // case.
                if(xRoot.Attributes["AllowRequired"] != null) { AllowRequired                   = bool.Parse(xRoot.Attributes["AllowRequired"].Value);                 } // Should this config allow the user to pick items within it     
                if(xRoot.Attributes["Name"]          != null) { Title                           = xRoot.Attributes["Name"].Value;                                       }
                if(xRoot.Attributes["Author"]        != null) { Author                          = xRoot.Attributes["Author"].Value;                                     }
                if(xRoot.Attributes["Description"]   != null) { Description                     = xRoot.Attributes["Description"].Value;                                }
                if(xRoot.Attributes["Image"]         != null) { ImagePath                       = xRoot.Attributes["Image"].Value;                                      }
                // The value is a Windows file time as written by GetXml with ToFileTime, converted
                // back to local time; a non-numeric value throws into the catch below.
                if(xRoot.Attributes["LastModified"]  != null) { LastUpdate                      = DateTime.FromFileTime( long.Parse(xRoot.Attributes["LastModified"].Value) );        }

                SharedData.Log.AddLine("Getting headings", _modCode);

                // GetElementsByTagName finds Heading elements at any depth, in document order;
                // each one's direct children are all treated as sections.
                foreach(XmlNode hd in xDoc.GetElementsByTagName("Heading")) {
                    string idValue = hd.Attributes["ID"]?.Value;
                    if(string.IsNullOrEmpty(idValue)) { FileFormatIsCurrent = false; }
                    // HeadingText is required: a missing attribute throws a NullReferenceException
                    // here, which ends loading through the catch below with the headings read so
                    // far kept.
                    HeadingVM h = new HeadingVM(hd.Attributes["HeadingText"].Value, this, hd.Attributes["Description"]?.Value, idValue);
                    if(hd.Attributes["IsChecked"] != null) {
                        // An unparsable IsChecked value yields false, which becomes both the
                        // default and the current state.
                        _ = bool.TryParse(hd.Attributes["IsChecked"].Value, out bool b);
                        h.IsCheckedDefault = b;
                        h.IsChecked        = b;
                    }

                    foreach(XmlNode chd in hd.ChildNodes) {
                        SectionVM s = CreateChildStructure(chd, h);

                        h.AddSection(s);
                    }

                    // A file written by GetXml also contains the unused marker heading, and
                    // GetUnusedSection later reuses it when its HeaderValue matches the marker
                    // text, instead of adding a second one.
                    AddHeading(h);
                }
            }
            catch(Exception ex) {
                SharedData.Log.AddLine($"Exception setting data from xml document:\r\n{ex}", _modCode);
                HasRead       = false;
                ReadException = ex;
            }
        }

        /// <summary>
        /// Creates a child structure from an xml node
        /// </summary>
        /// <param name="nd">The node to parse</param>
        /// <param name="hd">The heading this child structure will be assigned to</param>
        /// <returns>A section from the node recursive parsing</returns>
        private SectionVM CreateChildStructure(XmlNode nd, HeadingVM hd) {
            // Builds a section and, recursively, its nested sections and checks from one element;
            // attributes and child elements with names it does not know are ignored.
            string idValue = nd.Attributes?["ID"]?.Value;
            if(string.IsNullOrEmpty(idValue)) { FileFormatIsCurrent = false; }
            var section = new SectionVM(hd, idValue);
            foreach(XmlAttribute attr in nd.Attributes) {
                switch(attr.Name) {
                    case "SectionName":
                        section.Name        = attr.Value;
                        break;
                    case "Title":
                        section.Title       = attr.Value;
                        break;
                    case "IsChecked":
                        // An unparsable IsChecked yields false; checks without their own IsChecked
                        // inherit this default in CreateCheck.
                        bool.TryParse(attr.Value, out bool b);
                        section.IsCheckedDefault = b;
                        section.IsChecked        = b;
                        break;
                    case "Description":
                        section.Description = attr.Value;
                        break;
                }
            }

            // Child elements are handled in document order, so nested sections and checks keep
            // their file order; all sections, however deep, are tied to the same heading.
            foreach(XmlNode cn in nd.ChildNodes) {
                switch(cn.Name) {
                    case "Section":
                        var subSec = CreateChildStructure(cn, hd);
                        section.AddSection(subSec);
                        break;
                    case "Check":
                        var check = CreateCheck(cn, section);
                        // CreateCheck returns null when its parent is not a section, and such a
                        // check is dropped.
                        if(!(check is null)) { section.AddCheck(check); }

                        break;
                }
            }

            return section;
        }

        /// <summary>
        /// Converts an xml node created with CreateXmlCheck into a check
        /// </summary>
        /// <param name="nd">The node to create a check from</param>
        /// <param name="parent">The parent object, if the parent is not a section, returns null.</param>
        private CheckVM CreateCheck(XmlNode nd, object parent) {
            string idValue = nd.Attributes?["ID"]?.Value;
            if(string.IsNullOrEmpty(idValue)) { FileFormatIsCurrent = false; }
            var c = new CheckVM(this, idValue);
            // The check object exists before this test, but when the parent is not a section it is
            // discarded and null is returned.
            if(!(parent is SectionVM parentSection)) { return null; }

            c.ParentSection        = parentSection;
            // Provisional default from the parent; it is replaced after the attribute loop once
            // the check's own IsChecked is known.
            c.IsCheckedDefault     = parentSection.IsCheckedDefault;
            // The legacy model-check attributes are collected first and applied after the loop, so
            // the outcome does not depend on attribute order.
            bool? modelCkChkd      = null;
            bool? alwaysShowChkd   = null;
            bool? checkChkd        = null;

            foreach(XmlAttribute attr in nd.Attributes) {
                switch(attr.Name) {
                    case "CheckName":
                        c.Name = attr.Value;
                        break;
                    case "IsModelCheck":
                        modelCkChkd = bool.Parse(attr.Value);
                        break;
                    case "Description":
                        c.Description = attr.Value;
                        break;
                    case "ShowList":
                        alwaysShowChkd = bool.Parse(attr.Value);
                        break;
                    case "FailureMessage":
                        c.FailureMessage = attr.Value;
                        break;
                    case "ResultCondition":
                        // Only names defined in the enum are accepted; any other name throws,
                        // which ends loading through SetFromXml's catch.
                        if(Enum.IsDefined(typeof(CheckVM.ResultConditions), attr.Value)) {
                            c.ResultCondition = (CheckVM.ResultConditions)Enum.Parse(typeof(CheckVM.ResultConditions), attr.Value);
                        } else {
                            throw new Exception(MCResources.Warning_UnsupportedResultCondition);
                        }

                        break;
                    case "FailureCondition":
                        // Older failure-condition names are mapped to the current result
                        // conditions: "NoElements" to FailNoElements and "ReportElements" to
                        // FailMatchingElements; any other value throws.
                        switch(attr.Value) {
                            case "NoElements":
                                c.ResultCondition = CheckVM.ResultConditions.FailNoElements;
                                break;
                            case "ReportElements":
                                c.ResultCondition = CheckVM.ResultConditions.FailMatchingElements;
                                break;
                            default:
                                throw new ArgumentException(string.Format(MCResources.Warning_InvalidFailCondition, attr.Value));
                        }
                        break;
                    case "CheckType":
                        // The prebuilt check types also get default options here, such as counts
                        // shown for worksets; a PrebuiltOptions child read later replaces them.
                        switch(attr.Value) {
                            case "Worksets":
                                c.CheckType        = CheckVM.CheckTypes.Worksets;
                                c.PrebuiltOptions  = new OptionsWorksets { ShowCounts = true };
                                break;
                            case "DesignOptions":
                                c.CheckType        = CheckVM.CheckTypes.DesignOptions;
                                c.PrebuiltOptions  = new OptionsDesignOptions { ShowCounts = true };
                                break;
                            case "WarningCount":
                                c.CheckType        = CheckVM.CheckTypes.WarningCount;
                                c.PrebuiltOptions  = new OptionsWarnings { ShowList = false };
                                break;
                            default:
                                // Any other type name is parsed directly and throws if the enum
                                // does not define it.
                                c.CheckType        = (CheckVM.CheckTypes)Enum.Parse(typeof( CheckVM.CheckTypes ), attr.Value);
                                break;
                        }
                        break;
                    case "IsRequired":
                        // Unparsable text leaves IsRequired false, as TryParse sets its out value
                        // to false on failure.
                        bool.TryParse(attr.Value, out bool boolVal);
                        c.IsRequired = boolVal;
                        break;
                    case "IsChecked":
                        bool.TryParse(attr.Value, out bool optBoolVal);
                        checkChkd    = optBoolVal;
                        break;
                }
            }

            // An explicit IsChecked on the check wins; otherwise the parent section's default
            // applies, and the current state starts at that default.
            c.IsCheckedDefault = checkChkd.HasValue ? checkChkd.Value : c.ParentSection.IsCheckedDefault;
            c.IsChecked        = c.IsCheckedDefault;
            
            // The legacy flag overrides any ResultCondition read above: IsModelCheck="True" with
            // ShowList="True" gives FailMatchingElements, while ShowList absent or false gives
            // FailNoElements.
            if (modelCkChkd    == true) { c.ResultCondition = alwaysShowChkd == true ? CheckVM.ResultConditions.FailMatchingElements : CheckVM.ResultConditions.FailNoElements; }

            foreach(XmlNode child in nd.ChildNodes) {
                switch(child.Name) {
                    case "Filter":
                        var flt = CreateFilter(child, c);
                        c.Filters.Add(flt);
                        break;
                    case "PrebuiltOptions":
                        // This depends on CheckType from the attribute loop above, so options are
                        // read with the attribute names used for that type; other check types
                        // ignore the element.
                        switch(c.CheckType) {
                            case CheckVM.CheckTypes.Worksets: {
                                var opts       = new OptionsWorksets();
                                bool cntChkd = false;
                                // A missing or unparsable ShowCount leaves the option at its
                                // default, not the ShowCounts = true set for this type in the
                                // attribute loop, because a new options object replaces it.
                                if (bool.TryParse(child.Attributes?["ShowCount"]?.Value, out cntChkd)) { opts.ShowCounts = cntChkd; }
                                c.PrebuiltOptions = opts;
                                break;
                            }
                            case CheckVM.CheckTypes.DesignOptions: {
                                var opts       = new OptionsDesignOptions();
                                bool cntChkd = false;
                                if (bool.TryParse(child.Attributes?["ShowCount"]?.Value, out cntChkd)) { opts.ShowCounts = cntChkd; }
                                c.PrebuiltOptions = opts;
                                break;
                            }
                            case CheckVM.CheckTypes.FileName: {
                                // FileNamePattern is required here: without it the access throws
                                // and loading stops through SetFromXml's catch.
                                var opts               = new OptionsFileName { FileNamePattern = child.Attributes["FileNamePattern"].Value };
                                c.PrebuiltOptions = opts;
                                break;
                            }
                            case CheckVM.CheckTypes.WarningCount: {
                                var opts       = new OptionsWarnings();
                                bool lstChkd = false;
                                if (bool.TryParse(child.Attributes?["ShowList"]?.Value, out lstChkd)) { opts.ShowList = lstChkd; }
                                c.PrebuiltOptions = opts;
                                break;
                            }
                        }
                        break;
                }
            }

            return c;
        }

        /// <summary>
        /// Converts an xml node made with CreateXmlFilter into a Filter
        /// </summary>
        /// <param name="nd">The node to convert into a filter</param>
        /// <param name="parent">
        /// The check this filter will be added to later in the Creation of a check. 
        /// Currently not used in converting from node to filter, but needed for proper initialization of FilterVM
        /// </param>
        private FilterVM CreateFilter(XmlNode nd, CheckVM parent) {
            string idValue = nd.Attributes?["ID"]?.Value;
            if(string.IsNullOrEmpty(idValue)) { FileFormatIsCurrent = false; }
            var f = new FilterVM(parent, idValue);

            foreach(XmlAttribute attr in nd.Attributes) {
                switch(attr.Name) {
                    case "Operator":
                        // Enum attributes are parsed by name and throw on unknown names, which
                        // ends loading through SetFromXml's catch.
                        f.Operator              = (FilterVM.Operators)Enum.Parse(typeof(FilterVM.Operators), attr.Value);
                        break;
                    case "Category":
                        switch(attr.Value) {
                            // Older category names are mapped to current ones: "Heirarchy" to
                            // TypeOrInstance and "SystemType" to APIType; any other name must be a
                            // defined category.
                            case "Heirarchy":
                                f.Category      = FilterVM.Categories.TypeOrInstance;
                                break;
                            case "SystemType":
                                f.Category      = FilterVM.Categories.APIType;
                                break;
                            default:
                                f.Category      = (FilterVM.Categories)Enum.Parse(typeof(FilterVM.Categories), attr.Value);
                                break;
                        }
                        break;
                    case "Property":
                        f.Property              = attr.Value;
                        break;
                    case "Condition":
                        f.Condition             = (FilterVM.Conditions) Enum.Parse(typeof(FilterVM.Conditions), attr.Value);
                        break;
                    case "Value":
                        f.Value                 = attr.Value;
                        break;
                    case "CaseInsensitive":
                        // Unlike most flags above, this uses bool.Parse, so a non-boolean value
                        // throws instead of defaulting to false.
                        f.CaseInsensitive       = bool.Parse(attr.Value);
                        break;
                    case "Unit":
                        var parsedU              = (UnitConverter.Units)Enum.Parse(typeof(UnitConverter.Units), attr.Value);
                        f.Unit                   = parsedU;
                        break;
                    case "UnitClass":
                        var parsedUC             = (UnitConverter.UnitClasses)Enum.Parse(typeof(UnitConverter.UnitClasses), attr.Value);
                        f.UnitClass              = parsedUC;
                        break;
                    case "FieldTitle":
                        f.FieldTitle            = attr.Value;
                        break;
                    case "UserDefined":
                        f.FieldIsUserDefined    = bool.Parse(attr.Value);
                        break;
                    case "Validation":
                        f.Validation            = (FilterVM.ValidationTypes)Enum.Parse(typeof(FilterVM.ValidationTypes), attr.Value);
                        break;
                }
            }

            return f;
        }

        /// <summary>
        /// Gets an xml document from the data stored in this configuration
        /// </summary>
        /// <returns>An xml document filled with the configuration data</returns>
        public XmlDocument GetXml() {
            SharedData.Log.AddLine("Creating XML Document", _modCode);
            XmlDocument xDoc = new XmlDocument();

            XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xDoc.AppendChild(xDec);

            SharedData.Log.AddLine("Creating Root Node", _modCode);
            // This element is appended after the declaration, which makes it the last child that
            // SetFromXml takes as the root.
            XmlNode root = xDoc.CreateElement("MCSettings");

            XmlAttribute allowReq   = xDoc.CreateAttribute("AllowRequired");
            allowReq.Value          = AllowRequired.ToString();

            XmlAttribute configName = xDoc.CreateAttribute("Name");
            configName.Value        = Title;

            XmlAttribute configAut  = xDoc.CreateAttribute("Author");
            configAut.Value         = Author;

            XmlAttribute configDesc = xDoc.CreateAttribute("Description");
            configDesc.Value        = Description;

            XmlAttribute configImg  = xDoc.CreateAttribute("Image");
            configImg.Value         = ImagePath;

            XmlAttribute configUpdt = xDoc.CreateAttribute("LastModified");
            // DateTime.MinValue stands for no recorded date and would throw in ToFileTime, since
            // file times start in 1601, so the current time is written instead; SetFromXml reads
            // it back with FromFileTime.
            configUpdt.Value        = LastUpdate == DateTime.MinValue ? DateTime.Now.ToFileTime().ToString() : LastUpdate.ToFileTime().ToString();

            root.Attributes.Append(allowReq);
            root.Attributes.Append(configName);
            root.Attributes.Append(configAut);
            root.Attributes.Append(configDesc);
            root.Attributes.Append(configImg);
            root.Attributes.Append(configUpdt);

            SharedData.Log.AddLine("Creating Headings", _modCode);
            foreach(HeadingVM hd in Headings) {
                SharedData.Log.AddLine($"Creating Heading '{hd.HeaderValue}'", _modCode);
                XmlNode hdNode          = xDoc.CreateElement("Heading");
                XmlAttribute idAttr     = xDoc.CreateAttribute("ID");
                idAttr.Value            = hd.Id.ToString();
                hdNode.Attributes.Append(idAttr);

                XmlAttribute hdText     = xDoc.CreateAttribute("HeadingText");
                hdText.Value            = hd.HeaderValue;
                hdNode.Attributes.Append(hdText);

                XmlAttribute hdDesc     = xDoc.CreateAttribute("Description");
                hdDesc.Value            = hd.Description;
                hdNode.Attributes.Append(hdDesc);

                XmlAttribute hdActive   = xDoc.CreateAttribute("IsChecked");;
                // The default checked state is saved, not the current one; current choices belong
                // in the run-state document.
                hdActive.Value          = hd.IsCheckedDefault.ToString();
                hdNode.Attributes.Append(hdActive);

                root.AppendChild(hdNode);


                // Sections are written recursively, so nested sections and their checks end up
                // under the heading element in the same order as in the model.
                foreach(SectionVM sc in hd.Sections) {
                    XmlNode scNode = CreateXmlSection(sc, xDoc);
                    hdNode.AppendChild(scNode);
                }
            }

            xDoc.AppendChild(root);
            SharedData.Log.AddLine("Returning constructed document", _modCode);
            return xDoc;
        }

        /// <summary>
        /// Converts a section VM into an xml node
        /// </summary>
        /// <param name="sc">The section view model to convert</param>
        /// <param name="xDoc">The xml document to use to construct the node</param>
        private XmlNode CreateXmlSection(SectionVM sc, XmlDocument xDoc) {
            // Mirrors CreateChildStructure: the same attribute names are written, with the default
            // checked state stored as IsChecked.
            XmlNode node            = xDoc.CreateElement("Section");

            XmlAttribute idAttr     = xDoc.CreateAttribute("ID");
            idAttr.Value            = sc.Id.ToString();
            node.Attributes.Append(idAttr);

            XmlAttribute scName     = xDoc.CreateAttribute("SectionName");
            scName.Value            = sc.Name;
            node.Attributes.Append(scName);

            XmlAttribute title      = xDoc.CreateAttribute("Title");
            title.Value             = sc.Title;
            node.Attributes.Append(title);

            XmlAttribute isChecked  = xDoc.CreateAttribute("IsChecked");
            isChecked.Value         = sc.IsCheckedDefault.ToString();
            node.Attributes.Append(isChecked);

            XmlAttribute scDesc     = xDoc.CreateAttribute("Description");
            scDesc.Value            = sc.Description;
            node.Attributes.Append(scDesc);


            // Nested sections are written before checks; the reader handles children by element
            // name, so this order makes no difference on load.
            foreach(SectionVM scSectionVm in sc.SubSections) {
                XmlNode scSection = CreateXmlSection(scSectionVm, xDoc);
                node.AppendChild(scSection);
            }

            foreach(CheckVM scCheckVm in sc.Checks) {
                XmlNode scCheck = CreateXmlCheck(scCheckVm, xDoc);
                node.AppendChild(scCheck);
            }

            return node;
        }

        /// <summary>
        /// Converts a CheckVM into an XmlNode
        /// </summary>
        /// <param name="ck">The check to convert</param>
        /// <param name="xDoc">The xml document to use to construct the node</param>
        private XmlNode CreateXmlCheck(CheckVM ck, XmlDocument xDoc) {
            XmlNode node            = xDoc.CreateElement("Check");

            XmlAttribute idAttr     = xDoc.CreateAttribute("ID");
            idAttr.Value            = ck.Id.ToString();
            node.Attributes.Append(idAttr);

            XmlAttribute ckName     = xDoc.CreateAttribute("CheckName");
            ckName.Value            = ck.Name;
            node.Attributes.Append(ckName);

            XmlAttribute ckDesc     = xDoc.CreateAttribute("Description");
            ckDesc.Value            = ck.Description;
            node.Attributes.Append(ckDesc);

            XmlAttribute failMsg    = xDoc.CreateAttribute("FailureMessage");
            failMsg.Value           = ck.FailureMessage;
            node.Attributes.Append(failMsg);

            XmlAttribute resCon     = xDoc.CreateAttribute("ResultCondition");
            // The current ResultCondition name is always written instead of the legacy
            // IsModelCheck, ShowList or FailureCondition attributes, so loading an old file and
            // saving it converts it to the current form.
            resCon.Value            = ck.ResultCondition.ToString();
            node.Attributes.Append(resCon);

            XmlAttribute ckTyp      = xDoc.CreateAttribute("CheckType");
            ckTyp.Value             = ck.CheckType.ToString();
            node.Attributes.Append(ckTyp);

            XmlAttribute ckReq      = xDoc.CreateAttribute("IsRequired");
            ckReq.Value             = ck.IsRequired.ToString();
            node.Attributes.Append(ckReq);

            XmlAttribute isChkd     = xDoc.CreateAttribute("IsChecked");
            isChkd.Value            = ck.IsCheckedDefault.ToString();
            node.Attributes.Append(isChkd);

            // The options element is written only when the check has options; the cast in each
            // case assumes the options match the check type, and other types get an element with
            // no attributes.
            if(!(ck.PrebuiltOptions is null)) {
                var optNode = xDoc.CreateElement("PrebuiltOptions");
                switch(ck.CheckType) {
                    case CheckVM.CheckTypes.Worksets: {
                        var opts     = (OptionsWorksets)ck.PrebuiltOptions;
                        // The attribute is named ShowCount, matching what CreateCheck reads,
                        // though the property is ShowCounts.
                        var cntAttr = xDoc.CreateAttribute("ShowCount");
                        cntAttr.Value = opts.ShowCounts.ToString();
                        optNode.Attributes.Append(cntAttr);
                        break;
                    }
                    case CheckVM.CheckTypes.DesignOptions: {
                        var opts     = (OptionsDesignOptions)ck.PrebuiltOptions;
                        var cntAttr  = xDoc.CreateAttribute("ShowCount");
                        cntAttr.Value = opts.ShowCounts.ToString();
                        optNode.Attributes.Append(cntAttr);
                        break;
                    }
                    case CheckVM.CheckTypes.FileName: {
                        var opts     = (OptionsFileName)ck.PrebuiltOptions;
                        var fnAttr   = xDoc.CreateAttribute("FileNamePattern");
                        fnAttr.Value = opts.FileNamePattern;
                        optNode.Attributes.Append(fnAttr);
                        break;
                    }
                    case CheckVM.CheckTypes.WarningCount: {
                        var opts      = (OptionsWarnings)ck.PrebuiltOptions;
                        var cntAttr   = xDoc.CreateAttribute("ShowList");
                        cntAttr.Value = opts.ShowList.ToString();
                        optNode.Attributes.Append(cntAttr);
                        break;
                    }
                }

                node.AppendChild(optNode);
            }

            // All filters are written here, including user-defined ones with their default values;
            // the run-state document keeps the values users enter.
            foreach(FilterVM flt in ck.Filters) {
                XmlNode fltNode = CreateXmlFilter(flt, xDoc);
                node.AppendChild(fltNode);
            }

            return node;
        }

        /// <summary>
        /// Converts a FilterVM into an Xml Node
        /// </summary>
        /// <param name="flt">The filter to convert into a node</param>
        /// <param name="xDoc">The xml document to use to construct the node</param>
        private XmlNode CreateXmlFilter(FilterVM flt, XmlDocument xDoc) {
            // Writes every attribute that CreateFilter reads, with enums stored by name, so a
            // filter survives a save and reload.
            var fltNode                = xDoc.CreateElement("Filter");

            XmlAttribute idAttr        = xDoc.CreateAttribute("ID");
            idAttr.Value               = flt.Id.ToString();
            fltNode.Attributes.Append(idAttr);

            XmlAttribute optr          = xDoc.CreateAttribute("Operator");
            optr.Value                 = flt.Operator.ToString();
            fltNode.Attributes.Append(optr);

            XmlAttribute cat           = xDoc.CreateAttribute("Category");
            cat.Value                  = flt.Category.ToString();
            fltNode.Attributes.Append(cat);

            XmlAttribute prop          = xDoc.CreateAttribute("Property");
            prop.Value                 = flt.Property;
            fltNode.Attributes.Append(prop);

            XmlAttribute cond          = xDoc.CreateAttribute("Condition");
            cond.Value                 = flt.Condition.ToString();
            fltNode.Attributes.Append(cond);

            XmlAttribute val           = xDoc.CreateAttribute("Value");
            val.Value                  = flt.Value;
            fltNode.Attributes.Append(val);
            
            XmlAttribute ci            = xDoc.CreateAttribute("CaseInsensitive");
            ci.Value                   = flt.CaseInsensitive.ToString();
            fltNode.Attributes.Append(ci);

            XmlAttribute un = xDoc.CreateAttribute("Unit");
            un.Value        = flt.Unit.ToString();
            fltNode.Attributes.Append(un);
            
            XmlAttribute unc = xDoc.CreateAttribute("UnitClass");
            unc.Value       = flt.UnitClass.ToString();
            fltNode.Attributes.Append(unc);

            XmlAttribute fltFld        = xDoc.CreateAttribute("FieldTitle");
            fltFld.Value               = flt.FieldTitle;
            fltNode.Attributes.Append(fltFld);

            XmlAttribute fltFldUsr     = xDoc.CreateAttribute("UserDefined");
            fltFldUsr.Value            = flt.FieldIsUserDefined.ToString();
            fltNode.Attributes.Append(fltFldUsr);

            XmlAttribute valTyp        = xDoc.CreateAttribute("Validation");
            valTyp.Value               = flt.Validation.ToString();
            fltNode.Attributes.Append(valTyp);

            return fltNode;
        }

        /// <summary>
        /// Saves this configuration to the path specified
        /// </summary>
        /// <param name="exc">An output parameter that specifies any exception caught</param>
        /// <param name="filePath">The path to which the configuration will be saved</param>
        /// <returns>true if save succesfull, false if not</returns>
        private bool SaveToPath(out Exception exc, string filePath) {
            SharedData.Log.AddLine($"Saving to path '{filePath}'", _modCode);
            // Only the write is inside the try; the document is built before it, so an exception
            // from GetXml reaches the caller.
            var xDoc = GetXml();
            exc      = null;
            try {
                SharedData.Log.AddLine("Getting final save string", _modCode);

                // XmlDocument.Save replaces any existing file at the path.
                xDoc.Save(filePath);

                SharedData.Log.AddLine("Save Successful", _modCode);
                return true;
            } catch( Exception e ) {
                exc = e;
                SharedData.Log.AddLine($"Exception saving file:\r\n{e}", _modCode);
                return false;
            }

        }

        /// <summary>
        /// Attempts to load an image from the specified path
        /// </summary>
        /// <param name="storedPath">The path to load the image from</param>
        private ImageSource LoadImage(string storedPath) {
            ImageSource img;
            // A path that exists on disk or starts with "http" is loaded as is; otherwise only its
            // file-name part is looked up in the template folder, so a missing "C:\x\logo.png" is
            // tried as logo.png there.
            if(File.Exists(storedPath) || storedPath.StartsWith("http")) {
                try { img = new BitmapImage(new Uri(storedPath, UriKind.RelativeOrAbsolute)); } catch { img = null; }
            } else {
                string name = ImagePath;
                // If the stored path cannot yield a file name, the current ImagePath is used as
                // the name instead.
                try { name                        = Path.GetFileName(storedPath); } catch { }
                // Any failure to build the image gives null, so a bad path leaves MainImage empty
                // rather than throwing.
                try { img = new BitmapImage(new Uri(Path.Combine(SharedData.SetupInfo.TemplateFolder, name), UriKind.RelativeOrAbsolute)); } catch { img = null; }
            }

            return img;
        }
        #endregion


        /// <summary>
        /// Retrieves or creates the unused section.
        /// </summary>
        /// <returns>The only instance of the unused section in this configuration</returns>
        [Localizable(false)]
        private SectionVM GetUnusedSection() {
            // The marker text identifies both the heading and its section; since it is a fixed
            // non-localized string, a file that keeps it restores the same unused heading.
            var unusedHd =  Headings.FirstOrDefault(x => x.HeaderValue == "<--Unused-->");
            if(unusedHd == null) {
                // When missing, the heading is appended to the end of Headings; during
                // construction this runs before the change handler is attached, so it does not set
                // Dirty.
                unusedHd = new HeadingVM("<--Unused-->", this, "Checks that have been created but not placed in the structure yet.", "");
                Headings.Add(unusedHd);
            }

            var unused = unusedHd.Sections.FirstOrDefault(x => x.Name == "<--Unused-->");
            if(unused == null) {
                unused = new SectionVM(unusedHd, "") { Name = "<--Unused-->", Title = "Checks that have not been placed" };
                unusedHd.AddSection(unused);
                // Raised only when the section is created, so bindings to UnusedSection pick up
                // the new instance.
                OnPropertyChanged(nameof(UnusedSection));
            }
            return unused;
        }

        /// <summary>
        /// Order is every heading first, then each heading's sections depth-first; for heading H
        /// with section S holding checks c1 and c2 and subsection T holding c3, the result is H, S,
        /// c1, c2, T, c3.
        /// </summary>
        public List<StructureItemBase> GetFlattenedStructure() {
            List<StructureItemBase> output = new List<StructureItemBase>(Headings);
            foreach(SectionVM childSection in Headings.SelectMany(x => x.Sections)) {
                var flattenedResult = FlattenSection(childSection);
                if(flattenedResult != null && flattenedResult.Any()) { output.AddRange(flattenedResult); }
            }

            return output;
        }

        public List<StructureItemBase> FlattenSection(SectionVM section) {
            // A section comes first, then its own checks, then each subsection flattened the same
            // way.
            List<StructureItemBase> output = new List<StructureItemBase> { section };
            if (section.Checks != null && section.Checks.Any()) { output.AddRange(section.Checks); }

            foreach(SectionVM child in section.SubSections) {
                var subSection = FlattenSection(child);
                if(subSection != null && subSection.Any()) { output.AddRange(subSection); }
            }

            return output;
        }

        /// <summary>
        /// Case-insensitive substring match on header text or description, done by lowering both
        /// sides; searching "wall" matches a heading "Walls".
        /// </summary>
        public bool MatchesFilter(object obj, string searchTerm) {
            switch(obj) {
                // The marker heading, the marker section and checks whose direct parent is the
                // marker section fail their guards and fall through to false, so they never appear
                // in search results.
                case HeadingVM heading when heading.HeaderValue != "<--Unused-->":
                    return string.IsNullOrEmpty(searchTerm)
                        || ( heading.HeaderValue?.ToLower().Contains(searchTerm.ToLower()) ?? false )
                        || ( heading.Description?.ToLower().Contains(searchTerm.ToLower()) ?? false );
                case SectionVM section when section.Name != "<--Unused-->":
                    return string.IsNullOrEmpty(searchTerm)
                        || ( section.HeaderValue?.ToLower().Contains(searchTerm.ToLower()) ?? false )
                        || ( section.Description?.ToLower().Contains(searchTerm.ToLower()) ?? false );
                case CheckVM check when check.ParentSection.Name != "<--Unused-->":
                    return string.IsNullOrEmpty(searchTerm)
                        || ( check.HeaderValue?.ToLower().Contains(searchTerm.ToLower()) ?? false )
                        || ( check.Description?.ToLower().Contains(searchTerm.ToLower()) ?? false );
            }

            // Reached for the marker items and for any object that is not a heading, section or
            // check.
            return false;
        }
    }
}
