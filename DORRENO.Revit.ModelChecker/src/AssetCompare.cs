/*
 * Treats two visual assets as equal when their asset type and name both match; null equals only
 * null, and the hash mixes those same two fields.
 */
using Autodesk.Revit.DB.Visual;
using System.Collections.Generic;

namespace DORRENO.Revit.ModelChecker.MCCommands;

public class AssetCompare : IEqualityComparer<Asset>
{
	public bool Equals(Asset x, Asset y)
	{
		return x?.AssetType == y?.AssetType && x?.Name == y?.Name;
	}

	public int GetHashCode(Asset obj)
	{
		if (obj == null)
		{
			return 0;
		}
		return (obj.AssetType.GetHashCode() * 397) ^ (obj.Name?.GetHashCode() ?? 0);
	}
}
