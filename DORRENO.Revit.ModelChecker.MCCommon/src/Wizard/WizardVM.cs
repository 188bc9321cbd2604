/*
 * Builds a model check step by step from a wizard's answers and hands the finished CheckVM to
 * listeners. GeneratePage creates each page from a string id and wires its Continue event to
 * pg_Continue. pg_Continue reads the answer on the current page, updates the mode fields or adds
 * FilterVM objects (from GetFilterForPage or GetInstanceFilter) to the check being built, then
 * builds the page the chosen option names. Each move is animated: the incoming page waits in
 * NextPage while both pages swipe, and NextPage_TransitionComplete then makes it CurrentPage.
 * Pages left behind are stacked in a history list, so GoBack can undo the filters a page added and
 * StartOver can return to the first page, which resets the build.
 */
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// Holds one wizard run at a time: the check under construction, the mode answers that later
    /// pages depend on, and the page history. GoBack, StartOver, Finish and CancelWizard are the
    /// outside entry points. Forward moves come only from the pages' own Continue events, which
    /// GeneratePage routes to pg_Continue.
    /// </summary>
    public class WizardVM : NotifyBase
    {
        #region Events
        public delegate void CancelDelegate(WizardVM sender);
        public delegate void ForceCommandRequeryDelegate(WizardVM sender);
        public delegate void WizardCompleteDelegate(WizardVM sender, CheckVM constructedCheck);

        /// <summary>
        /// Raised by Finish with the completed check. The null-conditional call makes it a no-op
        /// when nobody has subscribed.
        /// </summary>
        public event WizardCompleteDelegate WizardComplete;
        /// <summary>
        /// Raised only by CancelWizard. The wizard does not reset or discard its own state when
        /// this fires.
        /// </summary>
        public event CancelDelegate Cancel;
        /// <summary>
        /// Raised at the end of every page transition, after CurrentPage has changed and NextPage
        /// has been cleared. Listeners can use it to re-evaluate anything that depends on which
        /// page is shown, such as whether there is history to go back to.
        /// </summary>
        public event ForceCommandRequeryDelegate ForceCommandRequery;
        #endregion //Events

        #region Properties
        private OptionPageVM _current;
        /// <summary>
        /// The page on screen. After the constructor it changes only in
        /// NextPage_TransitionComplete, so during an animation it still points at the outgoing
        /// page. The setter ignores equal values, so PropertyChanged is raised only on a real
        /// change.
        /// </summary>
        public OptionPageVM CurrentPage
        {
            get { return _current; }
            set 
            {
                if (_current == value)
                    return;

                _current = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        private OptionPageVM _next;
        /// <summary>
        /// The incoming page while a swipe runs, and null at all other times. GoBack, StartOver and
        /// pg_Continue set it; NextPage_TransitionComplete clears it once the page has arrived.
        /// </summary>
        public OptionPageVM NextPage
        {
            get { return _next; }
            set 
            {
                if (_next == value)
                    return;

                _next = value;
                OnPropertyChanged("NextPage");
            }
        }

        /// <summary>
        /// The check being assembled. It is created when START is answered, gains filters and
        /// sometimes a name along the way, is read by the DONE page and by Finish, and is set back
        /// to null when START becomes current again. GetFilterForPage, GetInstanceFilter and
        /// GeneratePage("DONE") all read it, so they work only after START has been answered.
        /// </summary>
        private CheckVM _buildingCheck;

        private bool _showWizardVan;
        /// <summary>
        /// Flag a view can bind to. Setting it to true also starts a 1.5-second timer whose handler
        /// sets it back to false, so it stays true only briefly.
        /// </summary>
        public bool ShowWizardVan
        {
            get { return _showWizardVan; }
            set
            {
                if (_showWizardVan == value)
                    return;

                _showWizardVan = value;
                OnPropertyChanged("ShowWizardVan");

                // Switching the flag off needs no timer; only a change to true goes on to start
                // one.
                if (!value)
                    return;

                // A timer from an earlier true keeps existing after it fires, so it is stopped and
                // disposed before the new one is made. This setter therefore has at most one live
                // timer at a time.
                if (_vanTimer != null)
                {
                    _vanTimer.Stop();
                    _vanTimer.Dispose();
                }
                // The interval is in milliseconds, so 1.5 × 1000 = 1500 ms. AutoReset keeps its
                // default of true, so Elapsed repeats every 1.5 s until this timer is replaced.
                // Repeated ticks find the flag already false, and the setter returns without
                // notifying.
                _vanTimer = new Timer(1.5 * 1000);
                _vanTimer.Elapsed += new ElapsedEventHandler(_vanTimer_Elapsed);
                _vanTimer.Start();
            }
        }

        /// <summary>
        /// With no SynchronizingObject set, System.Timers raises Elapsed on a thread-pool thread.
        /// The PropertyChanged for ShowWizardVan that follows is therefore raised from that thread,
        /// not the UI thread.
        /// </summary>
        void _vanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ShowWizardVan = false;
        }

        /// <summary>
        /// Created and replaced only by the ShowWizardVan setter.
        /// </summary>
        private Timer _vanTimer;

        /// <summary>
        /// Answer of the most recent FILTER page. True gives later filters the And operator and
        /// false gives them Exclude. It starts true, so filters built without visiting FILTER (the
        /// M240 path) use And. It is not reset when the wizard starts over.
        /// </summary>
        private bool _includeMode = true;
        /// <summary>
        /// Answer of the S100 page. It decides the ELEMENT page's category list and which options
        /// the MODEL page offers. It keeps its previous value when the coordination option, which
        /// has no AnswerArgs, is chosen.
        /// </summary>
        private S100PageOptions _checkMode = S100PageOptions.ElementCheck;
        /// <summary>
        /// Answer of E001, used only when _checkMode is ElementCheck. It picks the ELEMENT page's
        /// category list, and Structural adds the structural-type option to MODEL. All is only the
        /// starting value; E001 offers no option for it.
        /// </summary>
        private CategoryOptions _disciplineFilter = CategoryOptions.All;
        #endregion //Properties

        #region Constructor
        /// <summary>
        /// Pages left by forward moves, oldest first. While a run is in progress the first entry is
        /// the START page, which StartOver returns to, and the last is the page GoBack returns to.
        /// It is cleared when START becomes current again.
        /// </summary>
        private readonly List<OptionPageVM> _buildHistory = new List<OptionPageVM>();
        /// <summary>
        /// Starts on a freshly built START page. History is empty and no check exists until that
        /// page is answered.
        /// </summary>
        public WizardVM()
        {
            this.CurrentPage = this.GeneratePage("START");
        }
        #endregion //Constructor

        #region Command Methods
        /// <summary>
        /// Steps back one page. It removes the filters that page added when it was answered and
        /// pops it from history, so answering it again rebuilds those filters from the new answer.
        /// When history is empty (on the START page) it does nothing.
        /// </summary>
        public void GoBack()
        {
            OptionPageVM pg = _buildHistory.LastOrDefault();
            if (pg == null)
                return;

            //Remove any filters associated with the page
            foreach (FilterVM fil in pg.AddedFilters)
            {
                // AddedFilters was filled by pg_Continue when this page was answered, so removing
                // them undoes exactly what that answer added.
                this._buildingCheck.Filters.Remove(fil);
            }
            this._buildHistory.Remove(pg);

            // Places the returning page one width to the left: with FullWidth 800 the margin is
            // (-800, 0, 800, 0), the mirror of the forward placement in pg_Continue.
            pg.Margin = new Thickness(this.CurrentPage.FullWidth * -1, 0, this.CurrentPage.FullWidth, 0);
            this.NextPage = pg;
            this.NextPage.FullWidth = this.CurrentPage.FullWidth;
            // The handler is attached for each transition and removed in
            // NextPage_TransitionComplete. A page reached by GoBack may be shown again later, so
            // attaching it only once would not cover every transition.
            this.NextPage.TransitionComplete += new OptionPageVM.TransitionCompleteDelegate(NextPage_TransitionComplete);
            // The second argument is false for a backward move (pg_Continue passes true). The
            // first argument separates the outgoing page (true) from the incoming one (false).
            this.CurrentPage.Swipe(true, false);
            this.NextPage.Swipe(false, false);
        }

        /// <summary>
        /// Returns straight to the first page in history, the START page, without removing anything
        /// itself. The check and history are cleared in NextPage_TransitionComplete once START is
        /// current. While history is empty it does nothing.
        /// </summary>
        public void StartOver()
        {
            OptionPageVM pg = _buildHistory.FirstOrDefault();
            if (pg == null)
                return;

            pg.Margin = new Thickness(this.CurrentPage.FullWidth * -1, 0, this.CurrentPage.FullWidth, 0);
            // FullWidth is copied so the returning page travels the same distance as the outgoing
            // one.
            pg.FullWidth = this.CurrentPage.FullWidth;
            this.NextPage = pg;
            this.NextPage.TransitionComplete += new OptionPageVM.TransitionCompleteDelegate(NextPage_TransitionComplete);
            this.CurrentPage.Swipe(true, false);
            this.NextPage.Swipe(false, false);
        }

        /// <summary>
        /// Acts only when the current page is the DONE page; on any other page it returns without
        /// effect. It copies the page's name, description and failure text into the check, marks
        /// the check required and checked, and passes it to WizardComplete. pg_Continue also calls
        /// it when the DONE page continues.
        /// </summary>
        public void Finish()
        {
            PageDone pgFinish = CurrentPage as PageDone;
            if (pgFinish == null)
                return;

            this._buildingCheck.Name = pgFinish.Name;
            this._buildingCheck.Description = pgFinish.Description;
            this._buildingCheck.FailureMessage = pgFinish.FailText;
            this._buildingCheck.IsRequired = true;
            this._buildingCheck.IsChecked = true;
            
            this.WizardComplete?.Invoke(this, this._buildingCheck);
        }

        /// <summary>
        /// Only notifies listeners; the current page, history and check stay as they are.
        /// </summary>
        public void CancelWizard()
        {
            this.Cancel?.Invoke(this);
        }
        #endregion //Command Methods

        #region Methods
        /// <summary>
        /// Handles every page's Continue. It first applies the answer on CurrentPage to the check
        /// or the mode fields, then builds the page named by nextPageId, passes continueArgs into
        /// it, pushes the current page on history and starts the forward swipe. The answer must be
        /// applied first: START creates the check and M240 sets its name before
        /// GeneratePage("DONE") copies those values.
        /// </summary>
        private void pg_Continue(OptionPageVM sender, string nextPageId, object continueArgs)
        {
            switch (this.CurrentPage.PageId)
            {
                // Each answered START creates a new check, replacing any earlier one. Its
                // ResultCondition comes from the chosen option's AnswerArgs.
                case "START":
                    this._buildingCheck = new CheckVM(null, "")
                    {
                        ResultCondition = (CheckVM.ResultConditions)((PageQuestions)this.CurrentPage).SelectedOption.AnswerArgs
                    };
                    break;
                // The coordination option has no AnswerArgs, so the null test leaves _checkMode
                // unchanged for it. The other four options each carry an S100PageOptions value.
                case "S100":
                    if (((PageQuestions)this.CurrentPage).SelectedOption.AnswerArgs != null)
                        _checkMode = (S100PageOptions)((PageQuestions)this.CurrentPage).SelectedOption.AnswerArgs;
                    break;
                // A coordination check is complete after this one answer. Its filters (one for
                // ModelGroup, two otherwise) are added to the check and recorded on the page so
                // GoBack can remove them.
                case "M240":
                    PageQuestions pgmodelMode = this.CurrentPage as PageQuestions;
                    List<FilterVM> addFilters = GetFilterForPage(pgmodelMode);
                    addFilters.ForEach(x => this._buildingCheck.Filters.Add(x));
                    this.CurrentPage.AddedFilters.AddRange(addFilters);
                    break;
                // Adds one filter per checked category. GetFilterForPage decides which of them get
                // the Or operator.
                case "ELEMENT":
                    List<FilterVM> categoryFilters = GetFilterForPage(this.CurrentPage);
                    categoryFilters.ForEach(x => this._buildingCheck.Filters.Add(x));
                    this.CurrentPage.AddedFilters.AddRange(categoryFilters);
                    break;
                // Each option on E001 carries a CategoryOptions value, and each option on FILTER
                // carries a bool, so these casts hold as long as an option is selected.
                case "E001":
                    _disciplineFilter = (CategoryOptions)((PageQuestions)this.CurrentPage).SelectedOption.AnswerArgs;
                    break;
                case "FILTER":
                    _includeMode = (bool)((PageQuestions)this.CurrentPage).SelectedOption.AnswerArgs;
                    break;
                // The room/space, phase, level, host, view, workset, design-option and
                // structural-type options set GenerateInstanceFilter, so choosing one adds an
                // instance-only filter right away. The parameter and family-name options do not.
                case "MODEL":
                    if(((PageQuestions)this.CurrentPage).SelectedOption.GenerateInstanceFilter)
                    {
                        FilterVM instFilter = GetInstanceFilter();
                        _buildingCheck.Filters.Add(instFilter);
                        this.CurrentPage.AddedFilters.Add(instFilter);
                    }
                    break;
                case "E110":
                    // The false answer (leading to DONE) adds the instance-only filter here. The
                    // true answer leads to FILTER and adds nothing.
                    if (!((bool)((PageQuestions)this.CurrentPage).SelectedOption.AnswerArgs))
                    {
                        FilterVM instFilter = GetInstanceFilter();
                        _buildingCheck.Filters.Add(instFilter);
                        this.CurrentPage.AddedFilters.Add(instFilter);
                    }
                    break;
                case "E210":
                    PageParameter pgParam = this.CurrentPage as PageParameter;
                    // A parameter page switched to UserDefined adds no filter now. The filter is
                    // built later on the USER DEFINED page, with this page as its source. E330 and
                    // NAME skip in the same way.
                    if (pgParam == null || pgParam.UserDefined)
                        break;

                    FilterVM filterVMParam = GetFilterForPage(pgParam).First();
                    this._buildingCheck.Filters.Add(filterVMParam);
                    this.CurrentPage.AddedFilters.Add(filterVMParam);
                    break;
                // These pages always give exactly one filter, so First() takes it without further
                // checks.
                case "E240":
                case "E250":
                case "E300":
                case "E320":
                case "E340":
                case "E350":
                case "E400":
                    FilterVM filterVMStruc = GetFilterForPage(this.CurrentPage).First();
                    this._buildingCheck.Filters.Add(filterVMStruc);
                    this.CurrentPage.AddedFilters.Add(filterVMStruc);
                    break;
                case "E330":
                    PageLevel pgLvl = this.CurrentPage as PageLevel;
                    if (pgLvl == null || pgLvl.UserDefined)
                        break;

                    FilterVM filterVMLevel = GetFilterForPage(this.CurrentPage).First();
                    this._buildingCheck.Filters.Add(filterVMLevel);
                    this.CurrentPage.AddedFilters.Add(filterVMLevel);
                    break;
                case "NAME":
                    PageName pgName = this.CurrentPage as PageName;
                    if (pgName == null || pgName.UserDefined)
                        break;

                    FilterVM filterVM = GetFilterForPage(this.CurrentPage).First();
                    this._buildingCheck.Filters.Add(filterVM);
                    this.CurrentPage.AddedFilters.Add(filterVM);
                    break;
                case "USER DEFINED":
                    PageUserDefined upg = this.CurrentPage as PageUserDefined;
                    if (upg == null)
                        break;

                    // Builds the filter the source page would have produced, then turns it into a
                    // user-defined field with a title, a default value and a Validation cast from
                    // the Id of the first checked parameter type. First throws
                    // InvalidOperationException if no type is checked, and GetFilterForPage must
                    // have a case for the source page's id.
                    FilterVM uFilter = GetFilterForPage(upg.SourcePage).First();
                    uFilter.FieldIsUserDefined = true;
                    uFilter.FieldTitle = upg.FieldName;
                    uFilter.Value = upg.DefaultValue;
                    uFilter.Validation = (FilterVM.ValidationTypes)upg.ParameterTypes.First(x => x.IsChecked).Id;
                    this._buildingCheck.Filters.Add(uFilter);
                    this.CurrentPage.AddedFilters.Add(uFilter);
                    break;
                case "DONE":
                    // Finish runs before the next-page step below. That step goes on only if
                    // nextPageId names a page GeneratePage knows.
                    Finish();
                    break;
            }

            // False only when leaving E110 with the false answer. The short-circuit keeps the
            // PageQuestions cast from running on any other page. GeneratePage reads this value
            // only when building REPEAT, where it hides the add-another option.
            bool allowAddAnother = (this.CurrentPage.PageId != "E110") || (bool)((PageQuestions)this.CurrentPage).SelectedOption.AnswerArgs;
            OptionPageVM newPage = GeneratePage(nextPageId, allowAddAnother);
            // An id with no case, including null, gives no page. The wizard then stays where it
            // is, and history and NextPage are not touched.
            if (newPage == null)
                return;

            // continueArgs passes data from the chosen answer into the new page. Three kinds are
            // handled; any other value is ignored.
            if (continueArgs != null)
            {
                // A room/space value, the kind E220's options carry, is passed to every option of
                // the new question page through Option.SetRoomOrSpace.
                if (continueArgs is RoomSpaceOptions)
                {
                    RoomSpaceOptions rso = (RoomSpaceOptions)continueArgs;
                    PageQuestions pgRoomSpace = newPage as PageQuestions;
                    if (pgRoomSpace != null)
                    {
                        foreach (Option opt in pgRoomSpace.Options)
                            opt.SetRoomOrSpace(rso);
                    }
                }
                else if (continueArgs is NamingArgs)
                {
                    // Naming data tells the NAME page which kind of object it names and whether it
                    // compares numbers. GetFilterForPage later maps that ObjectType to a filter
                    // category.
                    NamingArgs args = continueArgs as NamingArgs;
                    if (args != null)
                    {
                        PageName pgName = newPage as PageName;
                        if (pgName != null)
                        {
                            pgName.IsNumber = args.IsNumber;
                            pgName.ObjectType = args.ObjectType;
                        }
                    }
                }
                else
                {
                    // A page passed as the argument becomes the source of a USER DEFINED page,
                    // whose filter is later built as that source page would build it.
                    OptionPageVM svpg = continueArgs as OptionPageVM;
                    if (svpg != null)
                    {
                        PageUserDefined userDef = newPage as PageUserDefined;
                        if (userDef != null)
                        {
                            userDef.SetSourcePage(svpg);
                        }
                    }
                }
            }

            // Forward placement: the new page starts one width to the right, so FullWidth 800
            // gives (800, 0, -800, 0). FullWidth is copied so both pages move the same distance.
            newPage.Margin = new Thickness(this.CurrentPage.FullWidth, 0, this.CurrentPage.FullWidth * -1, 0);
            newPage.FullWidth = this.CurrentPage.FullWidth;

            // Pushed only after a next page exists, so a failed build leaves history unchanged.
            // GoBack later pops this entry and StartOver reads the first one.
            this._buildHistory.Add(this.CurrentPage);
            this.NextPage = newPage;
            this.NextPage.TransitionComplete += new OptionPageVM.TransitionCompleteDelegate(NextPage_TransitionComplete);
            // The second argument true marks a forward move. The outgoing page gets true as its
            // first argument and the incoming page gets false, as in GoBack and StartOver.
            this.CurrentPage.Swipe(true, true);
            this.NextPage.Swipe(false, true);

            //Check for secret code
            if (((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) &&
                   (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) &&
                   (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                // Holding Alt, Ctrl and Shift together (either side of each) while continuing
                // raises the van flag for 1.5 seconds. Keyboard.IsKeyDown reads the key state at
                // this moment, after the swipe has started.
                this.ShowWizardVan = true;
            }
        }

        /// <summary>
        /// Ends every transition. It detaches itself first, so a page shown again later through
        /// GoBack or StartOver does not carry the handler twice. Arriving at START by any route
        /// discards the check and the history, so the next START answer begins a new build. The
        /// incoming page then becomes current and NextPage is cleared before listeners are asked to
        /// requery.
        /// </summary>
        void NextPage_TransitionComplete(OptionPageVM sender)
        {
            sender.TransitionComplete -= new OptionPageVM.TransitionCompleteDelegate(NextPage_TransitionComplete);

            if (sender.PageId == "START")
            {
                this._buildingCheck = null;
                this._buildHistory.Clear();
            }

            this.CurrentPage = sender;
            this.NextPage = null;
            this.ForceCommandRequery?.Invoke(this);
        }

        /// <summary>
        /// Builds any page by id. Each option names the id of the page that follows and usually an
        /// AnswerArgs value that pg_Continue or GetFilterForPage reads back. Unknown ids return
        /// null. Every page except E110 gets its Continue wired at the end; E110 wires itself and
        /// returns early. showFilterOnRepeat matters only for REPEAT.
        /// </summary>
        private OptionPageVM GeneratePage([Localizable(false)] string pageId, bool showFilterOnRepeat = true)
        {
            OptionPageVM page = null;
            switch (pageId)
            {
                case "START":
                    #region Start
                    // Four result modes, all leading to S100. The chosen ResultConditions value
                    // becomes the new check's ResultCondition in pg_Continue.
                    page = new PageQuestions()
                    {
                        PageId = "START",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "S100",
                                AnswerArgs = CheckVM.ResultConditions.FailMatchingElements,
                                ButtonImage = this.GetButtonImage("Start_Matching"),
                                PrimaryText = MCResources.Wizard_Pages_Start_Matching_PrimaryText,
                                DescriptionText = string.Empty
                            },
                            new Option()
                            {
                                NextPageId = "S100",
                                AnswerArgs = CheckVM.ResultConditions.FailNoElements,
                                ButtonImage = this.GetButtonImage("Start_NotFound"),
                                PrimaryText = MCResources.Wizard_Pages_Start_NoMatching_PrimaryText,
                                DescriptionText = string.Empty
                            },
                            new Option()
                            {
                                NextPageId = "S100",
                                AnswerArgs = CheckVM.ResultConditions.CountOnly,
                                ButtonImage = this.GetButtonImage("Start_Count"),
                                PrimaryText = MCResources.Wizard_Pages_Start_Count_PrimaryText,
                                DescriptionText = string.Empty
                            },
                            new Option()
                            {
                                NextPageId = "S100",
                                AnswerArgs = CheckVM.ResultConditions.CountAndList,
                                ButtonImage = this.GetButtonImage("Start_List"),
                                PrimaryText = MCResources.Wizard_Pages_Start_List_PrimaryText,
                                DescriptionText = string.Empty
                            },
                        }
                    };
                    break;
                #endregion //Start
                case "S100":
                    #region S100
                    // Element checks go through E001 to pick a discipline. Annotative, datum and
                    // view checks go straight to ELEMENT. The coordination option carries no
                    // AnswerArgs and leads to M240.
                    page = new PageQuestions()
                    {
                        PageId = "S100",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "E001",
                                AnswerArgs = S100PageOptions.ElementCheck,
                                ButtonImage = this.GetButtonImage("Start_Elem"),
                                PrimaryText = MCResources.Wizard_Pages_S100_Element_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_S100_Element_Description
                            },
                            new Option()
                            {
                                NextPageId = "ELEMENT",
                                AnswerArgs = S100PageOptions.Annotative,
                                ButtonImage = this.GetButtonImage("Start_Anno"),
                                PrimaryText = MCResources.Wizard_Pages_S100_Annotative_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_S100_Annotative_Description
                            },
                            new Option()
                            {
                                NextPageId = "ELEMENT",
                                AnswerArgs = S100PageOptions.Datum,
                                ButtonImage = this.GetButtonImage("Start_Datum"),
                                PrimaryText = MCResources.Wizard_Pages_S100_Datum_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_S100_Datum_Description
                            },
                            new Option()
                            {
                                NextPageId = "ELEMENT",
                                AnswerArgs = S100PageOptions.Views,
                                ButtonImage = this.GetButtonImage("Start_View"),
                                PrimaryText = MCResources.Wizard_Pages_S100_Views_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_S100_Views_Description
                            },
                            new Option()
                            {
                                NextPageId = "M240",
                                PrimaryText = MCResources.Wizard_Pages_M100_Coordination_PrimaryText,
                                ButtonImage = this.GetButtonImage("M100_Coord"),
                                DescriptionText = MCResources.Wizard_Pages_M100_Coordination_Description
                            },
                        }
                    };
                    break;
                #endregion //S100
                case "M240":
                    #region M240
                    // Every coordination choice goes straight to DONE. GetFilterForPage turns the
                    // CoordinationOptions value into the filters and the check's name and
                    // description.
                    page = new PageQuestions()
                    {
                        PageId = "M240",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "DONE",
                                AnswerArgs = CoordinationOptions.Duplicate,
                                ButtonImage = this.GetButtonImage("M240_Duplicate"),
                                PrimaryText = MCResources.Wizard_Pages_M240_Duplicate_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_All_InCurrentAndLinkedModels_Description
                            },
                            new Option()
                            {
                                NextPageId = "DONE",
                                AnswerArgs = CoordinationOptions.GenericModel,
                                ButtonImage = this.GetButtonImage("M240_Generic"),
                                PrimaryText = MCResources.Wizard_Pages_M240_GenericModels_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_All_InCurrentAndLinkedModels_Description
                            },
                            new Option()
                            {
                                NextPageId = "DONE",
                                AnswerArgs = CoordinationOptions.ModelGroup,
                                ButtonImage = this.GetButtonImage("M240_Groups"),
                                PrimaryText = MCResources.Wizard_Pages_M240_ModelGroups_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_All_InCurrentAndLinkedModels_Description
                            },
                            new Option()
                            {
                                NextPageId = "DONE",
                                AnswerArgs = CoordinationOptions.InPlace,
                                ButtonImage = this.GetButtonImage("M240_InPlace"),
                                PrimaryText = MCResources.Wizard_Pages_M240_InPlace_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_All_InCurrentAndLinkedModels_Description
                            },
                            new Option()
                            {
                                NextPageId = "DONE",
                                AnswerArgs = CoordinationOptions.Mass,
                                ButtonImage = this.GetButtonImage("M240_Mass"),
                                PrimaryText = MCResources.Wizard_Pages_M240_Mass_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_All_InCurrentAndLinkedModels_Description
                            },
                        }
                    };
                    break;
                #endregion //M240
                case "ELEMENT":
                    #region ELEMENT
                    // The category list page. Which list it offers depends on the earlier S100
                    // answer and, for element checks, the E001 answer.
                    PageListSelect pgMain = new PageListSelect()
                    {
                        PageId = "ELEMENT",
                        NextPageId = "E110"
                    };
                    switch (this._checkMode)
                    {
                        case S100PageOptions.Annotative:
                            pgMain.SelectedFilter = PageListSelect.CategoryFilters.Annotative;
                            break;
                        case S100PageOptions.Datum:
                            pgMain.SelectedFilter = PageListSelect.CategoryFilters.Datum;
                            break;
                        // For element checks the discipline decides. CategoryOptions.All has no
                        // case, so SelectedFilter keeps whatever value PageListSelect starts with.
                        case S100PageOptions.ElementCheck:
                            switch (this._disciplineFilter)
                            {
                                case CategoryOptions.Architectural:
                                    pgMain.SelectedFilter = PageListSelect.CategoryFilters.Architectural;
                                    break;
                                case CategoryOptions.MEP:
                                    pgMain.SelectedFilter = PageListSelect.CategoryFilters.MEP;
                                    break;
                                case CategoryOptions.Structural:
                                    pgMain.SelectedFilter = PageListSelect.CategoryFilters.Structural;
                                    break;
                            }
                            break;
                        case S100PageOptions.Views:
                            pgMain.SelectedFilter = PageListSelect.CategoryFilters.View;
                            break;
                    }

                    page = pgMain;
                    break;
                #endregion //ELEMENT
                case "E001":
                    #region E001
                    // The discipline answer is stored in _disciplineFilter and read by ELEMENT and
                    // MODEL.
                    page = new PageQuestions()
                    {
                        PageId = "E001",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "ELEMENT",
                                AnswerArgs = CategoryOptions.Architectural,
                                ButtonImage = this.GetButtonImage("E001_Architectural"),
                                PrimaryText = MCResources.Wizard_Pages_E001_Architectural_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_E001_Architectural_Description
                            },
                            new Option()
                            {
                                NextPageId = "ELEMENT",
                                AnswerArgs = CategoryOptions.MEP,
                                ButtonImage = this.GetButtonImage("E001_MEP"),
                                PrimaryText = MCResources.Wizard_Pages_E001_MEP_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_E001_MEP_Description
                            },
                            new Option()
                            {
                                NextPageId = "ELEMENT",
                                AnswerArgs = CategoryOptions.Structural,
                                ButtonImage = this.GetButtonImage("E001_Structural"),
                                PrimaryText = MCResources.Wizard_Pages_E001_Structural_PrimaryText,
                                DescriptionText = MCResources.Wizard_Pages_E001_Structural_Description
                            }
                        }
                    };
                    break;
                #endregion //E001
                case "E110":
                    #region E110
                    // True (leading to FILTER) starts adding conditions. False (leading to DONE)
                    // adds an instance-only filter in pg_Continue and ends the build.
                    PageQuestions pq = new PageQuestions()
                    {
                        PageId = "E110"                        
                    };
                    pq.Options.Add(new Option()
                        {
                            NextPageId = "FILTER",
                            AnswerArgs = true,
                            ButtonImage = this.GetButtonImage("E110_Match"),
                            PrimaryText = MCResources.Wizard_Pages_E110_Info_PrimaryText
                        });
                    pq.Options.Add(new Option()
                        {
                            NextPageId = "DONE",
                            AnswerArgs = false,
                            ButtonImage = this.GetButtonImage("E110_Placed"),
                            PrimaryText = MCResources.Wizard_Pages_E110_Placed_PrimaryText
                        });
                    // Wired and returned here instead of through the common wiring at the end, so
                    // the handler is attached only once.
                    pq.Continue += new OptionPageVM.ContinueDelegate(pg_Continue);
                    return pq;
                #endregion //E110
                case "FILTER":
                    #region FILTER
                    // Sets _includeMode for every filter built until the next FILTER page, so each
                    // round of conditions can be an include or an exclude.
                    page = new PageQuestions()
                    {
                        PageId = "FILTER",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "MODEL",
                                ButtonImage = this.GetButtonImage("Filter_Include"),
                                PrimaryText = MCResources.Wizard_Pages_Filter_Include_PrimaryText,
                                AnswerArgs = true
                            },
                            new Option()
                            {
                                NextPageId = "MODEL",
                                ButtonImage = this.GetButtonImage("Filter_Exclude"),
                                PrimaryText = MCResources.Wizard_Pages_Filter_Exclude_PrimaryText,
                                AnswerArgs = false
                            }
                        }
                    };
                    break;
                #endregion //FILTER
                case "MODEL":
                    #region Model Filters
                    // The option list depends on the mode. ElementCheck gives 8 options (9 with
                    // the Structural discipline). Annotative gives 3: parameter, view and family
                    // name. Datum gives 3: parameter, workset and design option. Views gives only
                    // the parameter option.
                    PageQuestions pgModels = new PageQuestions()
                        {
                            PageId = "MODEL"
                        };
                    pgModels.Options.Add(new Option()
                    {
                        NextPageId = "E210",
                        PrimaryText = MCResources.Wizard_Pages_Model_Parameter_PrimaryText,
                        GenerateInstanceFilter = false
                    });
                    if (_checkMode == S100PageOptions.ElementCheck)
                    {
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "E220",
                            PrimaryText = MCResources.Wizard_Pages_Model_RoomOrSpace_PrimaryText,
                            GenerateInstanceFilter = true
                        });
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "E230",
                            PrimaryText = MCResources.Wizard_Pages_Model_Phase_PrimaryText,
                            GenerateInstanceFilter = true
                        });
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "E260",
                            PrimaryText = MCResources.Wizard_Pages_Model_Level_PrimaryText,
                            GenerateInstanceFilter = true
                        });
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "E270",
                            PrimaryText = MCResources.Wizard_Pages_Model_Host_PrimaryText,
                            GenerateInstanceFilter = true
                        });
                    }
                    if (_checkMode == S100PageOptions.Annotative)
                    {
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "E200",
                            PrimaryText = MCResources.Wizard_Pages_Model_View_PrimaryText,
                            GenerateInstanceFilter = true
                        });
                    }
                    if (_checkMode == S100PageOptions.ElementCheck || _checkMode == S100PageOptions.Annotative)
                    {
                        // The family-name path sets no instance filter. Its NamingArgs tell the
                        // NAME page that it names families.
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "NAME",
                            PrimaryText = MCResources.Wizard_Pages_Model_FamilyName_PrimaryText,
                            GenerateInstanceFilter = false,
                            AnswerArgs = new NamingArgs()
                            {
                                IsNumber = false,
                                ObjectType = PageName.NamingObjectTypes.Family
                            }
                        });
                    }
                    if (_checkMode == S100PageOptions.Datum || _checkMode == S100PageOptions.ElementCheck)
                    {
                        // Workset and design-option names also add the instance-only filter when
                        // chosen. Each carries its own NamingArgs ObjectType for the NAME page.
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "NAME",
                            PrimaryText = MCResources.Wizard_Pages_Model_Workset_PrimaryText,
                            GenerateInstanceFilter = true,
                            AnswerArgs = new NamingArgs()
                            {
                                IsNumber = false,
                                ObjectType = PageName.NamingObjectTypes.Workset
                            }
                        });
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "NAME",
                            PrimaryText = MCResources.Wizard_Pages_Model_Option_PrimaryText,
                            GenerateInstanceFilter = true,
                            AnswerArgs = new NamingArgs()
                            {
                                IsNumber = false,
                                ObjectType = PageName.NamingObjectTypes.Option
                            }
                        });
                    }
                    if (_checkMode == S100PageOptions.ElementCheck && _disciplineFilter == CategoryOptions.Structural)
                    {
                        pgModels.Options.Add(new Option()
                        {
                            NextPageId = "E240",
                            PrimaryText = MCResources.Wizard_Pages_Model_StructuralType_PrimaryText,
                            GenerateInstanceFilter = true
                        });
                    }
                    page = pgModels;
                    break;
                #endregion //Model Filters
                case "E200":
                    #region E200
                    // A view name leads to the NAME page, with View as the object type. Being in a
                    // view leads to E300.
                    page = new PageQuestions()
                    {
                        PageId = "E200",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "NAME",
                                ButtonImage = this.GetButtonImage("E200_Name"),
                                PrimaryText = MCResources.Wizard_Pages_E200_ViewName_PrimaryText,
                                AnswerArgs = new NamingArgs()
                                {
                                    IsNumber = false, 
                                    ObjectType = PageName.NamingObjectTypes.View
                                }
                            },
                            new Option()
                            {
                                NextPageId = "E300",
                                ButtonImage = this.GetButtonImage("E200_InView"),
                                PrimaryText = MCResources.Wizard_Pages_E200_InView_PrimaryText
                            }
                        }
                    };
                    break;
                #endregion //E200
                case "E210":
                    #region E210
                    // Condition list for a parameter filter. Ten of the conditions set
                    // RequiresAdditionalData, so the typed value is used. Defined, Undefined,
                    // HasValue and HasNoValue need no value, and GetFilterForPage stores
                    // Label_True instead.
                    page = new PageParameter()
                    {
                        PageId = "E210",
                        NextPageId = "REPEAT",
                        Items =
                        {
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Equal, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Equal, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.NotEqual, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.NotEqual, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.GreaterThan, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.GreaterThan, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.LessThan, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.LessThan, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.GreaterOrEqual, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.GreaterOrEqual, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.LessOrEqual, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.LessOrEqual, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Contains, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Contains, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.DoesNotContain, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.DoesNotContain, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Defined, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Defined, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Undefined, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Undefined, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.HasValue, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.HasValue, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.HasNoValue, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.HasNoValue, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.MatchesParameter, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.MatchesParameter, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.DoesNotMatchParameter, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.DoesNotMatchParameter, false)
                            }
                        }
                    };
                    break;
                #endregion //E210
                case "E220":
                    #region E220
                    // Both answers lead to E310 and carry a RoomSpaceOptions value, which
                    // pg_Continue passes to the next page's options.
                    page = new PageQuestions()
                    {
                        PageId = "E220",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "E310",
                                ButtonImage = this.GetButtonImage("E220_Room"),
                                PrimaryText = MCResources.Wizard_Pages_E220_Room_PrimaryText,
                                AnswerArgs = RoomSpaceOptions.Room
                            },
                            new Option()
                            {
                                NextPageId = "E310",
                                ButtonImage = this.GetButtonImage("E220_Space"),
                                PrimaryText = MCResources.Wizard_Pages_E220_Space_PrimaryText,
                                AnswerArgs = RoomSpaceOptions.Space
                            }
                        }
                    };
                    break;
                #endregion //E220
                case "E230":
                    #region E230
                    // Created and demolished phase names lead to the NAME page with their own
                    // object types. Phase status leads to E320.
                    page = new PageQuestions()
                    {
                        PageId = "E230",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "NAME",
                                ButtonImage = this.GetButtonImage("E230_Created"),
                                PrimaryText = MCResources.Wizard_Pages_E230_Created_PrimaryText,
                                AnswerArgs = new NamingArgs()
                                {
                                    IsNumber = false,
                                    ObjectType = PageName.NamingObjectTypes.PhaseCreated
                                }
                            },
                            new Option()
                            {
                                NextPageId = "NAME",
                                ButtonImage = this.GetButtonImage("E230_Demolished"),
                                PrimaryText = MCResources.Wizard_Pages_E230_Demolished_PrimaryText,
                                AnswerArgs = new NamingArgs()
                                {
                                    IsNumber = false,
                                    ObjectType = PageName.NamingObjectTypes.PhaseDemolished
                                }
                            },
                            new Option()
                            {
                                NextPageId = "E320",
                                ButtonImage = this.GetButtonImage("E230_Status"),
                                PrimaryText = MCResources.Wizard_Pages_E230_Status_PrimaryText
                            }
                        }
                    };
                    break;
                #endregion //E230
                case "E240":
                    #region E240
                    // Each string Id here is stored as the filter value. The page's yes/no answer
                    // chooses Equal or NotEqual.
                    page = new PageYesNoFilter()
                    {
                        PageId = "E240",
                        NextPageId = "REPEAT",
                        Options =
                        {
                            new ListItemVM()
                            {
                                Id = "Beam",
                                Value = MCResources.Wizard_Pages_E240_Beam_PrimaryText
                            },
                            new ListItemVM()
                            {
                                Id = "Brace",
                                Value = MCResources.Wizard_Pages_E240_Brace_PrimaryText
                            },
                            new ListItemVM()
                            {
                                Id = "Column",
                                Value = MCResources.Wizard_Pages_E240_Column_PrimaryText
                            },
                            new ListItemVM()
                            {
                                Id = "Footing",
                                Value = MCResources.Wizard_Pages_E240_Footing_PrimaryText
                            },
                            new ListItemVM()
                            {
                                Id = "NonStructural",
                                Value = MCResources.Wizard_Pages_E240_NonStructural_PrimaryText
                            },
                            new ListItemVM()
                            {
                                Id = "UnknownFraming",
                                Value = MCResources.Wizard_Pages_E240_UnknownFraming_PrimaryText
                            }
                        }
                    };
                    break;
                #endregion //E240
                case "E250":
                    #region E250
                    // The typed text is matched with Equal as an API class name.
                    page = new PageTextEntry()
                    {
                        PageId = "E250",
                        NextPageId = "REPEAT"
                    };
                    break;
                #endregion //E250
                case "E260":
                    #region E260
                    // A level name leads to the NAME page with Level as the object type. Elevation
                    // leads to the E330 level page.
                    page = new PageQuestions()
                    {
                        PageId = "E260",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "NAME",
                                ButtonImage = this.GetButtonImage("E260_Name"),
                                PrimaryText = MCResources.Wizard_Pages_E260_Name_PrimaryText,
                                AnswerArgs = new NamingArgs()
                                {
                                    IsNumber = false,
                                    ObjectType = PageName.NamingObjectTypes.Level
                                }
                            },
                            new Option()
                            {
                                NextPageId = "E330",
                                ButtonImage = this.GetButtonImage("E260_Elevation"),
                                PrimaryText = MCResources.Wizard_Pages_E260_Elevation_PrimaryText
                            }
                        }
                    };
                    break;
                #endregion //E260
                case "E270":
                    #region E270
                    // Being hosted leads to E340. A host parameter leads to E350.
                    page = new PageQuestions()
                    {
                        PageId = "E270",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "E340",
                                ButtonImage = this.GetButtonImage("E270_Hosted"),
                                PrimaryText = MCResources.Wizard_Pages_E270_Hosted_PrimaryText
                            },
                            new Option()
                            {
                                NextPageId = "E350",
                                ButtonImage = this.GetButtonImage("E270_Parameter"),
                                PrimaryText = MCResources.Wizard_Pages_E270_HostParameter_PrimaryText
                            }
                        }
                    };
                    break;
                #endregion //E270
                case "E300":
                    #region E300
                    // The true or false answer becomes the value Label_True or Label_False of a
                    // View filter.
                    page = new PageQuestions()
                    {
                        PageId = "E300",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E300_InView"),
                                AnswerArgs = true,
                                PrimaryText = MCResources.Wizard_Pages_E300_InView_PrimaryText
                            },
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E300_NoView"),
                                AnswerArgs = false,
                                PrimaryText = MCResources.Wizard_Pages_E300_NotInView_PrimaryText
                            }
                        }
                    };
                    break;
                #endregion //E300
                case "E310":
                    #region E310
                    // Both the name and the number options use ObjectType Room. IsNumber makes the
                    // NAME filter compare Label_Number instead of Label_Name. The literal
                    // <RoomOrSpace> is passed as the format argument of each text.
                    page = new PageQuestions()
                    {
                        PageId = "E310",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "NAME",
                                ButtonImage = this.GetButtonImage("E310_Name"),
                                PrimaryText = string.Format(MCResources.Wizard_Pages_E310_Name_PrimaryText, "<RoomOrSpace>"),
                                AnswerArgs = new NamingArgs()
                                {
                                    IsNumber = false,
                                    ObjectType = PageName.NamingObjectTypes.Room
                                }
                            },
                            new Option()
                            {
                                NextPageId = "NAME",
                                ButtonImage = this.GetButtonImage("E310_Number"),
                                PrimaryText = string.Format(MCResources.Wizard_Pages_E310_Number_PrimaryText, "<RoomOrSpace>"),
                                AnswerArgs = new NamingArgs()
                                {
                                    IsNumber = true,
                                    ObjectType = PageName.NamingObjectTypes.Room
                                }
                            },
                            new Option()
                            {
                                NextPageId = "E400",
                                ButtonImage = this.GetButtonImage("E310_Placed"),
                                PrimaryText = string.Format(MCResources.Wizard_Pages_E310_Placed_PrimaryText, "<RoomOrSpace>")
                            }
                        }
                    };
                    break;
                #endregion //E310
                case "E320":
                    #region E320
                    // The chosen status's enum name becomes the filter value, so Temporary is
                    // stored as "Temporary". The page's text becomes the filter property.
                    page = new PageTextAndOptions()
                    {
                        PageId = "E320",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E320_Existing"),
                                PrimaryText = MCResources.Wizard_Pages_E320_Existing_PrimaryText,
                                AnswerArgs = PhaseStatusOptions.Existing
                            },
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E320_New"),
                                PrimaryText = MCResources.Wizard_Pages_E320_New_PrimaryText,
                                AnswerArgs = PhaseStatusOptions.New
                            },
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E320_Temporary"),
                                PrimaryText = MCResources.Wizard_Pages_E320_Temporary_PrimaryText,
                                AnswerArgs = PhaseStatusOptions.Temporary
                            },
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E320_Demolished"),
                                PrimaryText = MCResources.Wizard_Pages_E320_Demolished_PrimaryText,
                                AnswerArgs = PhaseStatusOptions.Demolished
                            },
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E320_Future"),
                                PrimaryText = MCResources.Wizard_Pages_E320_Future_PrimaryText,
                                AnswerArgs = PhaseStatusOptions.Future
                            }
                        }
                    };
                    break;
                #endregion //E320
                case "E330":
                    #region E330
                    // The level-elevation page. Its comparer and height become a Level filter,
                    // unless it is switched to UserDefined.
                    page = new PageLevel()
                    {
                        PageId = "E330",
                        NextPageId = "REPEAT"
                    };
                    break;
                #endregion //E330
                case "E340":
                    #region E340
                    // Hosted or not becomes a Host filter with the value Label_True or
                    // Label_False.
                    page = new PageQuestions()
                    {
                        PageId = "E340",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E340_Defined"),
                                PrimaryText = MCResources.Wizard_Pages_E340_Hosted_PrimaryText,
                                AnswerArgs = true
                            },
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E340_Undefined"),
                                PrimaryText = MCResources.Wizard_Pages_E320_NonHosted_PrimaryText,
                                AnswerArgs = false
                            }
                        }
                    };
                    break;
                #endregion //E340
                case "E350":
                    #region E350
                    // The same 14 conditions as E210, applied to the host's parameter. Only the
                    // two Matches conditions pass true to GetConditionDisplayLong here.
                    page = new PageParameter()
                    {
                        PageId = "E350",
                        NextPageId = "REPEAT",
                        Items =
                        {
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Equal, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Equal, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.NotEqual, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.NotEqual, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.GreaterThan, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.GreaterThan, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.LessThan, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.LessThan, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.GreaterOrEqual, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.GreaterOrEqual, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.LessOrEqual, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.LessOrEqual, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Contains, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Contains, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.DoesNotContain, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.DoesNotContain, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Defined, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Defined, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.Undefined, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.Undefined, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.HasValue, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.HasValue, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.HasNoValue, RequiresAdditionalData = false,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.HasNoValue, false)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.MatchesParameter, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.MatchesParameter, true)
                            },
                            new ListItemVM()
                            {
                                Id = FilterVM.Conditions.DoesNotMatchParameter, RequiresAdditionalData = true,
                                Value = SharedData.GetConditionDisplayLong(FilterVM.Conditions.DoesNotMatchParameter, true)
                            }
                        }
                    };
                    break;
                #endregion //E350
                case "E400":
                    #region E400
                    // Defined or not becomes a RoomPlaced or SpacePlaced filter, chosen by the
                    // selected option's RoomSpaceOption.
                    page = new PageQuestions()
                    {
                        PageId = "E400",
                        Options =
                        {
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E400_Defined"),
                                PrimaryText = string.Format(MCResources.Wizard_Pages_E400_Defined_PrimaryText, "<RoomOrSpace>"),
                                AnswerArgs = true
                            },
                            new Option()
                            {
                                NextPageId = "REPEAT",
                                ButtonImage = this.GetButtonImage("E400_Undefined"),
                                PrimaryText = string.Format(MCResources.Wizard_Pages_E400_Undefined_PrimaryText, "<RoomOrSpace>"),
                                AnswerArgs = false
                            }
                        }
                    };
                    break;
                #endregion //E400
                case "NAME":
                    #region NAME
                    // ObjectType and IsNumber are not set here. pg_Continue copies them in from
                    // the NamingArgs passed with the previous answer.
                    page = new PageName()
                    {
                        PageId = "NAME",
                        NextPageId = "REPEAT"
                    };
                    break;
                #endregion //NAME
                case "REPEAT":
                    #region REPEAT
                    // The loop point. Finished always leads to DONE. Add another returns to
                    // FILTER, so a further condition with its own include or exclude mode can
                    // follow. FILTER → MODEL → … → REPEAT can repeat any number of times.
                    PageQuestions pgRepeat = new PageQuestions()
                    {
                        PageId = "REPEAT"
                    };
                    pgRepeat.Options.Add(new Option()
                        {
                            NextPageId = "DONE",
                            ButtonImage = this.GetButtonImage("Repeat_Name"),
                            PrimaryText = MCResources.Wizard_Pages_Repeat_Finished_PrimaryText
                        });
                    if (showFilterOnRepeat)
                    {
                        pgRepeat.Options.Add(new Option()
                            {
                                NextPageId = "FILTER",
                                ButtonImage = this.GetButtonImage("Repeat_Filter"),
                                PrimaryText = MCResources.Wizard_Pages_Repeat_AddAnother_PrimaryText
                            });
                    }
                    page = pgRepeat;

                    break;
                #endregion //REPEAT
                case "USER DEFINED":
                    #region USER DEFINED
                    // Its source page is set through SetSourcePage in pg_Continue. Its filter is
                    // built from that source.
                    page = new PageUserDefined()
                    {
                        PageId = "USER DEFINED",
                        NextPageId = "REPEAT"
                    };
                    break;
                #endregion //USER DEFINED
                case "DONE":
                    #region DONE
                    // Prefilled from the check. A Custom check shows its own Name; other check
                    // types show PrebuiltCheckVM's title for the type. Failure text is shown for
                    // FailMatchingElements and FailNoElements, not for CountOnly or CountAndList.
                    page = new PageDone()
                    {
                        PageId = "DONE",
                        Description = this._buildingCheck.Description,
                        FailText = this._buildingCheck.FailureMessage,
                        Name = (this._buildingCheck.CheckType == CheckVM.CheckTypes.Custom) ? this._buildingCheck.Name : PrebuiltCheckVM.GetTitle(this._buildingCheck.CheckType),
                        ShowFailureText = this._buildingCheck.ResultCondition == CheckVM.ResultConditions.FailMatchingElements || this._buildingCheck.ResultCondition == CheckVM.ResultConditions.FailNoElements
                    };
                    break;
                #endregion //DONE
            }

            if (page == null)
                return null;

            // Common wiring for every page built above except E110.
            page.Continue += new OptionPageVM.ContinueDelegate(pg_Continue);
            return page;
        }

        /// <summary>
        /// Turns an answered page into filters bound to the check being built. ELEMENT returns one
        /// filter per checked item and M240 returns one or two; every other listed id returns
        /// exactly one. Ids without a case return null, so callers that use First() may pass only
        /// ids listed here. Most filters take their Operator from _includeMode: And when including,
        /// Exclude when excluding.
        /// </summary>
        private List<FilterVM> GetFilterForPage(OptionPageVM pg)
        {
            switch (pg.PageId)
            {
                case "ELEMENT":
                    #region ELEMENT
                    // True only when the check already has filters. Then the first new filter gets
                    // Or and the flag drops, so later ones keep FilterVM's default operator.
                    // Example: with 1 existing filter and 3 checked categories the operators are
                    // Or, default, default; with an empty check and 2 checked categories neither
                    // is set here.
                    bool first = this._buildingCheck.Filters.Count > 0;
                    List<FilterVM> filters = new List<FilterVM>();
                    // Each checked item's Id, turned into a string, becomes the property of an
                    // Included filter whose value is Label_True.
                    foreach (ListItemVM listOpt in (((PageListSelect)pg).ListItems.Where(x => x.IsChecked)))
                    {
                        FilterVM filter = new FilterVM(this._buildingCheck, "");
                        filter.Category = FilterVM.Categories.Category;
                        filter.Condition = FilterVM.Conditions.Included;
                        filter.Property = listOpt.Id.ToString();
                        filter.Value = MCResources.Label_True;
                        if (first)
                        {
                            filter.Operator = FilterVM.Operators.Or;
                            first = false;
                        }
                        filters.Add(filter);
                    }
                    return filters;
                #endregion //ELEMENT
                case "E210":
                    #region E210
                    // The selected item's Id is cast to a condition. When the condition needs no
                    // value, Label_True is stored instead of the typed text. The unit class and
                    // unit are copied from the page.
                    PageParameter pgParamter = (PageParameter)pg;
                    FilterVM filterParameter = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.Parameter,
                        Property = pgParamter.ParameterName,
                        Condition = (FilterVM.Conditions)pgParamter.SelectedItem.Id,
                        Value = pgParamter.SelectedItem.RequiresAdditionalData ? pgParamter.ParameterValue : MCResources.Label_True,
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude,
                        UnitClass = pgParamter.UnitClass,
                        Unit = pgParamter.Unit
                    };
                    return new List<FilterVM>() { filterParameter };
                #endregion //E210
                case "E240":
                    #region E240
                    // IsYes chooses Equal, otherwise NotEqual. Answering no with Column selected
                    // gives the value "Column" and the condition NotEqual.
                    PageYesNoFilter pgYesNoSelect = (PageYesNoFilter)pg;
                    FilterVM filterStructuralElement = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.StructuralType,
                        Property = MCResources.Label_Value,
                        Condition = pgYesNoSelect.IsYes ? FilterVM.Conditions.Equal : FilterVM.Conditions.NotEqual,
                        Value = pgYesNoSelect.SelectedItem.Id.ToString(),
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude
                    };
                    return new List<FilterVM>() { filterStructuralElement };
                #endregion //E240
                case "E250":
                    #region E250
                    // The text entered on E250 must equal the element's class name.
                    FilterVM filterClassName = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.APIType,
                        Property = MCResources.Label_ClassName,
                        Condition = FilterVM.Conditions.Equal,
                        Value = ((PageTextEntry)pg).Text,
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude
                    };
                    return new List<FilterVM>() { filterClassName };
                #endregion //E250
                case "E300":
                    #region E300
                    // No Condition is set for this filter, so it keeps FilterVM's default.
                    FilterVM filterInView = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.View,
                        Property = MCResources.Label_Defined,
                        Value = ((bool)((PageQuestions)pg).SelectedOption.AnswerArgs) ? MCResources.Label_True : MCResources.Label_False,
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude
                    };
                    return new List<FilterVM>() { filterInView };
                #endregion //E300
                case "E320":
                    #region E320
                    // The page is cast both as PageQuestions, for the selected status, and as
                    // PageTextAndOptions, for the property text, so the E320 page must work as
                    // both.
                    PhaseStatusOptions status = (PhaseStatusOptions)((PageQuestions)pg).SelectedOption.AnswerArgs;
                    FilterVM filterPhaseStatus = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.PhaseStatus,
                        Property = ((PageTextAndOptions)pg).Text,
                        Condition = FilterVM.Conditions.Equal,
                        Value = status.ToString(),
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude
                    };
                    return new List<FilterVM>() { filterPhaseStatus  };
                #endregion //E320
                case "E330":
                    #region E330
                    PageLevel pgLevel = (PageLevel)pg;
                    // InvariantCulture keeps the decimal point as "." whatever the user's locale,
                    // so a height of 3.5 is stored as "3.5", not "3,5". The condition comes from
                    // the first checked comparer, and First throws if none is checked.
                    FilterVM filterWorkset = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.Level,
                        Property = MCResources.Label_Elevation,
                        Condition = (FilterVM.Conditions)pgLevel.Comparers.First(x => x.IsChecked).Id,
                        Value = pgLevel.LevelHeight.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude
                    };
                    return new List<FilterVM>() { filterWorkset };
                #endregion //E330
                case "E340":
                    #region E340
                    PageQuestions pgHost = (PageQuestions)pg;
                    // Hosted or not becomes a Host filter with the value Label_True or
                    // Label_False.
                    FilterVM filterHost = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.Host,
                        Property = MCResources.Label_Defined,
                        Condition = FilterVM.Conditions.Equal,
                        Value = (bool)pgHost.SelectedOption.AnswerArgs ? MCResources.Label_True : MCResources.Label_False,
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude
                    };
                    return new List<FilterVM>() { filterHost };
                #endregion //E340
                case "E350":
                    #region E350
                    PageParameter pgHostParam = (PageParameter)pg;
                    // Built like the E210 filter, but in the HostParameter category.
                    FilterVM filterHostParameter = new FilterVM(this._buildingCheck, "")
                    {
                        Category = FilterVM.Categories.HostParameter,
                        Property = pgHostParam.ParameterName,
                        Condition = (FilterVM.Conditions)pgHostParam.SelectedItem.Id,
                        Value = pgHostParam.SelectedItem.RequiresAdditionalData ? pgHostParam.ParameterValue : MCResources.Label_True,
                        Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude,
                        Unit = pgHostParam.Unit,
                        UnitClass = pgHostParam.UnitClass
                    };
                    return new List<FilterVM>() { filterHostParameter};
                #endregion //E350
                case "E400":
                    #region E400
                    FilterVM filterHostPlaced = new FilterVM(this._buildingCheck, "");
                    // Room gives RoomPlaced; any other value gives SpacePlaced.
                    RoomSpaceOptions rko = ((PageQuestions)pg).SelectedOption.RoomSpaceOption;
                    filterHostPlaced.Category = ((rko == RoomSpaceOptions.Room) ? FilterVM.Categories.RoomPlaced : FilterVM.Categories.SpacePlaced);
                    filterHostPlaced.Property = MCResources.Label_Defined;
                    filterHostPlaced.Value = (bool)((PageQuestions)pg).SelectedOption.AnswerArgs ? MCResources.Label_True : MCResources.Label_False;
                    filterHostPlaced.Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude;
                    return new List<FilterVM>() { filterHostPlaced };
                #endregion //E400
                case "NAME":
                    #region NAME
                    PageName pgName = (PageName)pg;
                    // The property starts as Label_Name. Room and Space switch it to Label_Number
                    // when IsNumber is set. An ObjectType with no case leaves Category unset.
                    FilterVM filterName = new FilterVM(this._buildingCheck, "")
                    {
                        Property = MCResources.Label_Name,
                    };
                    switch (pgName.ObjectType)
                    {
                        case PageName.NamingObjectTypes.Family:
                            filterName.Category = FilterVM.Categories.Family;
                            break;
                        case PageName.NamingObjectTypes.Level:
                            filterName.Category = FilterVM.Categories.Level;
                            break;
                        case PageName.NamingObjectTypes.Option:
                            filterName.Category = FilterVM.Categories.DesignOption;
                            break;
                        case PageName.NamingObjectTypes.PhaseCreated:
                            filterName.Category = FilterVM.Categories.PhaseCreated;
                            break;
                        case PageName.NamingObjectTypes.PhaseDemolished:
                            filterName.Category = FilterVM.Categories.PhaseDemolished;
                            break;
                        case PageName.NamingObjectTypes.Room:
                            filterName.Category = FilterVM.Categories.Room;
                            if (pgName.IsNumber)
                                filterName.Property = MCResources.Label_Number;
                            break;
                        case PageName.NamingObjectTypes.Space:
                            filterName.Category = FilterVM.Categories.Space;
                            if (pgName.IsNumber)
                                filterName.Property = MCResources.Label_Number;
                            break;
                        case PageName.NamingObjectTypes.View:
                            filterName.Category = FilterVM.Categories.View;
                            break;
                        case PageName.NamingObjectTypes.Workset:
                            filterName.Category = FilterVM.Categories.Workset;
                            break;
                    }
                    // The condition comes from the first checked comparer, and First throws
                    // InvalidOperationException if none is checked.
                    filterName.Condition = (FilterVM.Conditions)pgName.Comparers.First(x => x.IsChecked).Id;
                    filterName.Value = pgName.Text;
                    filterName.Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude;
                    return new List<FilterVM>() { filterName };
                #endregion //NAME
                case "M240":
                    #region M240
                    // Duplicate, GenericModel, InPlace and Mass set isNegative, which adds the
                    // instance-only filter. ModelGroup returns its class-name filter alone. Every
                    // branch also sets the check's name and description, which the DONE page then
                    // shows.
                    CoordinationOptions opt = (CoordinationOptions)((PageQuestions)pg).SelectedOption.AnswerArgs;
                    FilterVM filter1 = new FilterVM(this._buildingCheck, "");
                    bool isNegative = false;
                    switch (opt)
                    {
                        case CoordinationOptions.Duplicate:
                            isNegative = true;
                            filter1.Category = FilterVM.Categories.Redundant;
                            filter1.Property = MCResources.Label_Location;
                            filter1.Condition = FilterVM.Conditions.Equal;
                            filter1.Value = MCResources.Label_True;
                            this._buildingCheck.Name = MCResources.Wizard_Checks_DuplicateElements_Name;
                            this._buildingCheck.Description = MCResources.Wizard_Checks_DuplicateElements_Description;
                            break;
                        case CoordinationOptions.GenericModel:
                            filter1.Category = FilterVM.Categories.Category;
                            filter1.Condition = FilterVM.Conditions.Included;
                            filter1.Property = "OST_GenericModel";
                            filter1.Value = MCResources.Label_True;
                            isNegative = true;
                            this._buildingCheck.Name = MCResources.Wizard_Checks_GenericModels_Name;
                            this._buildingCheck.Description = MCResources.Wizard_Checks_GenericModels_Description;
                            break;
                        case CoordinationOptions.InPlace:
                            filter1.Category = FilterVM.Categories.Family;
                            filter1.Property = MCResources.Label_InPlace;
                            filter1.Condition = FilterVM.Conditions.Equal;
                            filter1.Value = MCResources.Label_True;
                            isNegative = true;
                            this._buildingCheck.Name = MCResources.Wizard_Checks_InPlace_Name;
                            this._buildingCheck.Description = MCResources.Wizard_Checks_InPlace_Description;
                            break;
                        case CoordinationOptions.Mass:
                            filter1.Category = FilterVM.Categories.Category;
                            filter1.Condition = FilterVM.Conditions.Included;
                            filter1.Property = "OST_Mass";
                            filter1.Value = MCResources.Label_True;
                            isNegative = true;
                            this._buildingCheck.Name = MCResources.Wizard_Checks_Mass_Name;
                            this._buildingCheck.Description = MCResources.Wizard_Checks_Mass_Description;
                            break;
                        case CoordinationOptions.ModelGroup:
                            filter1.Category = FilterVM.Categories.APIType;
                            filter1.Property = MCResources.Label_ClassName;
                            filter1.Condition = FilterVM.Conditions.Equal;
                            filter1.Value = "Autodesk.Revit.DB.Group";
                            this._buildingCheck.Name = MCResources.Wizard_Checks_Groups_Name;
                            this._buildingCheck.Description = MCResources.Wizard_Checks_Groups_Description;
                            break;
                    }
                    // On the M240 path no FILTER page comes first, so _includeMode still holds its
                    // starting value of true, or whatever the last FILTER answer left.
                    filter1.Operator = _includeMode ? FilterVM.Operators.And : FilterVM.Operators.Exclude;

                    if (!isNegative)
                        return new List<FilterVM>() { filter1 };

                    return new List<FilterVM>() { filter1, this.GetInstanceFilter() };
                #endregion //M240
            }
            return null;
        }

        /// <summary>
        /// Loads a PNG from the Images/WizardIcons folder of the RMCCommon assembly through a pack
        /// URI; "E110_Match" becomes …/Images/WizardIcons/E110_Match.png. A new BitmapImage is made
        /// on each call.
        /// </summary>
        private ImageSource GetButtonImage([Localizable(false)] string fileName)
        {
            return new BitmapImage(new Uri("pack://application:,,,/RMCCommon;component/Images/WizardIcons/" + fileName + ".png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// A filter that keeps only instances: the ElementType property must equal Label_False. No
        /// Operator is set, so it keeps FilterVM's default. Used by the MODEL and E110 answers and
        /// by most M240 choices.
        /// </summary>
        private FilterVM GetInstanceFilter()
        {
            return new FilterVM(this._buildingCheck, "")
            {
                Category = FilterVM.Categories.TypeOrInstance,
                Property = MCResources.Label_ElementType,
                Condition = FilterVM.Conditions.Equal,
                Value = MCResources.Label_False
            };
        }
        #endregion //Methods

        /// <summary>
        /// E001 answers. All is only the starting value of _disciplineFilter.
        /// </summary>
        public enum CategoryOptions
        {
            Architectural,
            Structural,
            MEP,
            All
        }

        /// <summary>
        /// S100 answers, stored in _checkMode, which decides the ELEMENT list and the MODEL
        /// options.
        /// </summary>
        public enum S100PageOptions
        {
            ModelChecks,
            ElementCheck,
            Annotative,
            Datum,
            Views
        }

        /// <summary>
        /// M240 answers. GetFilterForPage maps each one to a filter and a prebuilt name and
        /// description.
        /// </summary>
        public enum CoordinationOptions
        {
            Duplicate,
            GenericModel,
            ModelGroup,
            InPlace,
            Mass
        }

        /// <summary>
        /// E220 answers, passed to the next page's options. E400 reads the option's value to choose
        /// between a RoomPlaced and a SpacePlaced filter.
        /// </summary>
        public enum RoomSpaceOptions
        {
            Room,
            Space
        }

        public enum PhaseOptions
        {
            Created,
            Demolished
        }

        /// <summary>
        /// E320 answers. Each member's name is stored as the phase-status filter value.
        /// </summary>
        public enum PhaseStatusOptions
        {
            Existing,
            New,
            Temporary,
            Demolished,
            Future
        }
    }
}
