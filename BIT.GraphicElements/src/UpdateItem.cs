/*
 * Holds the text of one change listed under a build.
 */
using System.Diagnostics;

namespace BIT.GraphicElements.Updates {
    [DebuggerDisplay("UpdateItem : {Text}")]
    public class UpdateItem {
        public string Text { get; set; } = null;
    }
}
