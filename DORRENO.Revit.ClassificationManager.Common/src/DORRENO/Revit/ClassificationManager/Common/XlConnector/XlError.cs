/*
 * Holds an error category, a user-facing message and an optional underlying exception. The class
 * and its category enum are both marked serializable. The constructor sets those three values;
 * ErrorData has no constructor parameter and stays null until it is assigned.
 */
namespace DORRENO.Revit.ClassificationManager.Common.XlConnector
{
    using System;

    /// <summary>
    ///     Generic class for handling errors
    /// </summary>
    [Serializable]
    public class XlError
    {
        #region Constructors

        public XlError(ErType ty, string uiText, Exception x = null)
        {
            this.EType = ty;
            this.UIText = uiText;
            this.Ex = x;
        }

        #endregion

        #region Re-Usable members

        [Serializable]
        public enum ErType
        {
            Unknown,
            FileOpen,
            FileCreateFailed,
            FileLoadFailed,
            SheetDoesNotExist,
            RowDoesNotExist
        }

        #endregion

        #region

        public string UIText { get; set; }

        public Exception Ex { get; set; }

        public ErType EType { get; set; }

        public string ErrorData { get; set; }

        #endregion
    }
}
