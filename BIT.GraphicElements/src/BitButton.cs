using System.Windows.Controls;

namespace BIT.GraphicElements
{
	/// <summary>The push button of the DORRENO dialogs.</summary>
	public class BitButton : Button
	{
	}
}
