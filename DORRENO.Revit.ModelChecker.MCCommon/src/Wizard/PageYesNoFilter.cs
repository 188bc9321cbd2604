/*
 * Holds a three-state yes/no answer for a wizard page: unanswered, yes or no. The state is exposed
 * as the paired IsYes and IsNo flags, with CanSelect true once either is set. CompletePage passes
 * NextPageId on to the completion event, and Reset returns the page to unanswered.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    public class PageYesNoFilter : OptionPageVM
    {
        private bool? _yesNoValue = null;

        public bool IsYes
        {
            get { return this._yesNoValue == true; }
            set
            {
                if (this._yesNoValue == value)
                    return;

                this._yesNoValue = value;
                OnPropertyChanged("IsYes");
                OnPropertyChanged("IsNo");
                OnPropertyChanged("CanSelect");
            }
        }

        public bool IsNo
        {
            get { return this._yesNoValue == false; }
            set
            {
                // Traced: from No, IsNo = false passes this check and flips the answer to Yes;
                // from Yes, IsNo = false returns here and the answer stays Yes.
                if (this._yesNoValue.HasValue && this._yesNoValue != value)
                    return;

                this._yesNoValue = !value;
                OnPropertyChanged("IsYes");
                OnPropertyChanged("IsNo");
                OnPropertyChanged("CanSelect");
            }
        }

        public bool CanSelect { get { return this._yesNoValue.HasValue; } }

        [Localizable(false)]
        public string NextPageId { get; set; }

        public ObservableCollection<ListItemVM> Options { get; set; }
        public ListItemVM SelectedItem { get; set; }

        public PageYesNoFilter()
        {
            this.Options = new ObservableCollection<ListItemVM>();
        }

        public override void CompletePage()
        {
            OnCompletionEvent(NextPageId, null);
        }

        public override void Reset()
        {
            this._yesNoValue = null;

            OnPropertyChanged("IsYes");
            OnPropertyChanged("IsNo");
            OnPropertyChanged("CanSelect");

            // SelectedItem raises no change notification, so bound views are not told it was
            // cleared.
            this.SelectedItem = null;
        }
    }
}
