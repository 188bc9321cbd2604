using System.Globalization;

namespace BIT.GraphicElements
{
	public static class Utility
	{
		/// <summary>Appends the UI language as the query argument "l" to a URL.</summary>
		public static string AddLanguageArgument(string url)
		{
			var separator = url.Contains("?") ? "&" : "?";
			return url + separator + "l=" + CultureInfo.CurrentUICulture.Name;
		}
	}
}
