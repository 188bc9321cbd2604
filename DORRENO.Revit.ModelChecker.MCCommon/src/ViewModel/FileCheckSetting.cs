using System.IO;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

/// <summary> Class to select file and if links should be checked </summary>
/// <remarks> Checks only for current if path is empty after trim </remarks>
public class FileCheckSetting : NotifyBase {
    private bool _links;
    /// <summary>
    /// Starts empty, so FileName gives the unsaved-file text until a path is set; a whitespace-only
    /// path counts as unsaved too.
    /// </summary>
    private string _path = string.Empty;

    /// <summary> The file path </summary>
    public string FilePath {
        get => _path;
        set {
            // Returning early on an equal value means bindings get no change event when nothing
            // changed.
            if (_path == value) return;
            _path = value;
            OnPropertyChanged(nameof(FilePath));
        }
    }

    /// <summary> Should links be checked </summary>
    public bool CheckLinks {
        get => _links;
        set {
            if (_links == value) return;
            _links = value;
            OnPropertyChanged(nameof(CheckLinks));
        }
    }

    /// <summary> The filename if specified otherwise return unsaved </summary>
    public string FileName =>
        string.IsNullOrWhiteSpace(_path)
            ? MCResources.DefaultText_UnsavedFile
            : Path.GetFileName(_path);
}
