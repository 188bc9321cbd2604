using System.Collections.Generic;
using System.Timers;
using System.Windows;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon.Wizard
{
    /// <summary>
    /// A page of the check wizard. A page slides in and out (Swipe) and tells the wizard which page comes next (Continue).
    /// </summary>
    public abstract class OptionPageVM : NotifyBase
    {
        /// <summary>
        /// nextPageId names the page to go to. continueArgs carries the answer, or the page itself
        /// for "USER DEFINED".
        /// </summary>
        public delegate void ContinueDelegate(OptionPageVM sender, string nextPageId, object continueArgs);
        public delegate void TransitionCompleteDelegate(OptionPageVM sender);

        public event ContinueDelegate Continue;
        public event TransitionCompleteDelegate TransitionComplete;

        /// <summary>
        /// With the 20 ms timer this gives a slide of about 200 ms.
        /// </summary>
        private const int _swipeSteps = 10;
        private double _fullWidth;
        private Thickness _margin;

        /// <summary>The id of the page in the wizard (e.g. "START", "E210")</summary>
        public string PageId { get; set; }

        /// <summary>The filters this page added to the check (removed again when the user goes back)</summary>
        public List<FilterVM> AddedFilters { get; } = new List<FilterVM>();

        /// <summary>The width of the wizard's page area</summary>
        public double FullWidth
        {
            get { return _fullWidth; }
            set
            {
                if (_fullWidth == value)
                    return;

                _fullWidth = value;
                OnPropertyChanged("FullWidth");
            }
        }

        /// <summary>The position of the page; 0 when shown, a full width left or right when out of sight</summary>
        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                if (_margin == value)
                    return;

                _margin = value;
                OnPropertyChanged("Margin");
            }
        }

        /// <summary>
        /// Slides the page out of sight (outgoing) or into sight, to the left (forward) or to the right; raises TransitionComplete at the end.
        /// </summary>
        public void Swipe(bool outgoing, bool forward)
        {
            // For example, with FullWidth 800, leaving forward ends at -800, leaving backward at
            // 800, and coming in at 0.
            double targetLeft = outgoing ? (forward ? -FullWidth : FullWidth) : 0;
            double startLeft = Margin.Left;
            int step = 0;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so Margin changes and
            // TransitionComplete arrive off the UI thread.
            var timer = new Timer(20);
            timer.Elapsed += (s, e) =>
            {
                step++;
                // Linear steps from the current position. Start 0 and target -800 give -240 at
                // step 3, and step 10 lands exactly on the target.
                double left = startLeft + (targetLeft - startLeft) * step / _swipeSteps;
                // The right margin mirrors the left so the page keeps its width while it moves.
                Margin = new Thickness(left, 0, -left, 0);
                if (step < _swipeSteps)
                    return;

                timer.Stop();
                timer.Dispose();
                TransitionComplete?.Invoke(this);
            };
            timer.Start();
        }

        /// <summary>Finishes the page with its answer</summary>
        public abstract void CompletePage();

        /// <summary>Clears the answer of the page</summary>
        public abstract void Reset();

        protected void OnCompletionEvent(string nextPageId, object args)
        {
            Continue?.Invoke(this, nextPageId, args);
        }
    }

    /// <summary>
    /// A page where the user enters data, then continues to a fixed next page, or to the "USER DEFINED" page for a value left to the user.
    /// </summary>
    public abstract class PageDataEntry : OptionPageVM
    {
        private bool _userDefined;

        public string NextPageId { get; set; }

        /// <summary>The value is left to the user of the checkset</summary>
        public bool UserDefined
        {
            get { return _userDefined; }
            set { if (_userDefined == value) return; _userDefined = value; OnPropertyChanged("UserDefined"); OnPropertyChanged("CanContinue"); }
        }

        public virtual bool CanContinue => true;

        public override void CompletePage()
        {
            // The page itself goes along as args; the fixed next page gets none.
            if (UserDefined)
                OnCompletionEvent("USER DEFINED", this);
            else
                OnCompletionEvent(NextPageId, null);
        }
    }
}
