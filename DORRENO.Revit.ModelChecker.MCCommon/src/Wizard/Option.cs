using System.Windows.Media;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// Information about the available options on a <see cref="PageOptions"/> page
    /// </summary>
    public class Option
    {
        /// <summary>
        /// Holds the enum's default value until SetRoomOrSpace is called.
        /// </summary>
        WizardVM.RoomSpaceOptions _roomOpt;
        /// <summary>
        /// Primary text displayed on the button
        /// </summary>
        public string PrimaryText { get;  set; }
        /// <summary>
        /// Description displayed under the button title
        /// </summary>
        public string DescriptionText { get;  set; }
        /// <summary>
        /// The ID of the next filter page on the user's path
        /// </summary>
        [System.ComponentModel.Localizable (false)]
        public string NextPageId { get;  set; }
        /// <summary>
        /// The object to send when the button is selected
        /// </summary>
        public object AnswerArgs { get; set; }
        /// <summary>
        /// If true, then the wizard view model should create a filter using this option
        /// </summary>
        public bool GenerateInstanceFilter { get;  set; }
        /// <summary>
        /// An image displayed on the button
        /// </summary>
        public ImageSource ButtonImage { get; set; }
        /// <summary>
        /// If true then there is a button image available, otherwise there is no button image
        /// </summary>
        public bool HasButtonImage => ButtonImage != null;
        /// <summary>
        /// Gets the prior selection of Room or Space
        /// </summary>
        public WizardVM.RoomSpaceOptions RoomSpaceOption => _roomOpt;
        /// <summary>
        /// Sets the option and updates the primary button text
        /// </summary>
        public void SetRoomOrSpace (WizardVM.RoomSpaceOptions opt)
        {
            _roomOpt = opt;
            // The first non-empty PrimaryText is kept as a template, so later calls replace the
            // placeholder in the original text, not in text already changed. PrimaryText must be
            // non-null on the first call, or Replace throws.
            if (string.IsNullOrEmpty (_primaryTemplate))
            {
                _primaryTemplate = PrimaryText;
            }
            // For example, "<RoomOrSpace> name" with Room gives "ROOM name".
            PrimaryText = _primaryTemplate.Replace ("<RoomOrSpace>", opt.ToString ().ToUpper ());
            switch (AnswerArgs)
            {
                // The NamingArgs object is changed in place, so any holder of it sees the new
                // object type.
                case NamingArgs narg:
                    narg.ObjectType = (opt == WizardVM.RoomSpaceOptions.Room) ? PageName.NamingObjectTypes.Room : PageName.NamingObjectTypes.Space;
                    break;
                // Only a null AnswerArgs is replaced with the option. Any other value is left as
                // it is.
                case null:
                    AnswerArgs = opt;
                    break;
            }
        }

        /// <summary>
        /// Empty until the first SetRoomOrSpace call captures PrimaryText.
        /// </summary>
        string _primaryTemplate = string.Empty;
    }
}
