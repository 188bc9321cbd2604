/*
 * Check preview card that raises EditCheck, CopyCheck or DeleteCheck with itself as sender when
 * the matching button is clicked, leaving the actual work to subscribers; with no subscriber a
 * click does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.ModelChecker.MCConfigurator
{
    public partial class UC_CheckPreview : UserControl
    {
        /// <summary>
        /// The three delegate types share one signature, so one handler method can serve all three
        /// events.
        /// </summary>
        public delegate void DeleteCheckDelegate(UC_CheckPreview sender);

        public delegate void CopyCheckDelegate(UC_CheckPreview sender);

        public delegate void EditCheckDelegate(UC_CheckPreview sender);

        public event EditCheckDelegate EditCheck;

        public event CopyCheckDelegate CopyCheck;

        public event DeleteCheckDelegate DeleteCheck;

        public UC_CheckPreview()
        {
            InitializeComponent();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            EditCheck?.Invoke(this);
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            CopyCheck?.Invoke(this);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteCheck?.Invoke(this);
        }
    }
}
