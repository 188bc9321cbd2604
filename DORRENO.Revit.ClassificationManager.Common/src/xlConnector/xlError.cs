/*
 * Describes a failure with a category, user-facing text, an optional exception and optional extra
 * data; being Serializable, it is passed by value when returned across a remoting boundary.
 */
using System;

namespace xlConnector
{
    [Serializable]
    public class xlError
    {
        [Serializable]
        public enum erType
        {
            Unknown,
            FileOpen,
            FileCreateFailed,
            FileLoadFailed,
            SheetDoesNotExist,
            RowDoesNotExist
        };

        public string UIText { get; set; }
        public Exception Ex { get; set; }
        public erType eType { get; set; }
        public string ErrorData { get; set; }

        /// <summary>
        /// ErrorData is left unset here; callers fill it through an initializer.
        /// </summary>
        public xlError(erType ty, string uiText, Exception x = null)
        {
            eType = ty;
            UIText = uiText;
            Ex = x;
        }
    }

}
