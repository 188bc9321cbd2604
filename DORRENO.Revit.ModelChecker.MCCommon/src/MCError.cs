using System;
using System.Diagnostics;
using JetBrains.Annotations;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
    /// <summary>
    ///     Represents an error encountered while executing checks
    /// </summary>
    [DebuggerDisplay("{UIText}")]
    public class MCError
    {
        /// <summary>
        ///     Create a new error with the specified UI and optional exception objects
        /// </summary>
        /// <param name="uiText"></param>
        /// <param name="ex"></param>
        public MCError([NotNull] string uiText, Exception ex = null)
        {
            // Null text is rejected here because the debugger display and UI read it directly.
            UIText = uiText ?? throw new ArgumentNullException(nameof(uiText));
            // May be null.
            ExObject = ex;
        }

        /// <summary>
        ///     Text to show in UI
        /// </summary>
        public string UIText { get; set; }

        /// <summary>
        ///     Exception object generated from the thrown exception
        /// </summary>
        public Exception ExObject { get; }

        /// <summary>
        /// Falls back to the localized default text when no exception was supplied, so this never
        /// returns null.
        /// </summary>
        public string ExceptionText => ExObject?.ToString() ?? MCResources.DefaultText_NoAdditionalErrorData;
    }
}
