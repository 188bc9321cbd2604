using System.ComponentModel;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     Base of the view models: raises <see cref="PropertyChanged" /> for a property name.
    /// </summary>
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pass nameof(Property) so the name stays correct when the property is renamed. Nothing
        /// happens when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
