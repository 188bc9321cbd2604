/*
 * Bindable record of one parameter: fixed name, type id and other id, plus instance and checked
 * flags that mark it dirty when they change.
 */
using System.Diagnostics;

namespace DORRENO.COBie.Core.Settings
{
    [DebuggerDisplay("{ParamName} : Instance={IsInstance}")]
    public class ParameterData : NotifyBase
    {
        private bool _checked;
        private bool _dirty;
        private bool _instance;

        public ParameterData(string paramName, bool inst, int typeId, int bipId)
        {
            ParamName = paramName;
            // The backing field is set directly, so construction leaves the item clean.
            _instance = inst;
            ParameterTypeId = typeId;
            BipId = bipId;
        }

        public bool IsInstance
        {
            get { return _instance; }
            set
            {
                if (_instance == value) return;
                _instance = value;
                // Changing IsInstance or IsChecked marks the item dirty and raises IsDirty with
                // its own notification.
                _dirty = true;
                OnPropertyChanged("IsInstance");
                OnPropertyChanged("IsDirty");
            }
        }

        public bool IsChecked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                _dirty = true;
                OnPropertyChanged("IsChecked");
                OnPropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// Settable so a caller can clear the flag after saving.
        /// </summary>
        public bool IsDirty
        {
            get { return _dirty; }
            set
            {
                if (_dirty == value) return;
                _dirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        public string ParamName { get; }

        public int ParameterTypeId { get; }

        public int BipId { get; }

        public ParameterData Clone()
        {
            // MemberwiseClone copies every field, including dirty and checked state, without
            // raising notifications.
            return this.MemberwiseClone() as ParameterData;
        }
    }
}
