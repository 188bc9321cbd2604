using Autodesk.Revit.DB.Visual;
using System.Collections.Generic;

namespace DORRENO.Revit.ModelChecker.MCCommands;

public class AssetCompare : IEqualityComparer<Asset>
{
	public bool Equals(Asset x, Asset y)
	{
		AssetType? assetType = x?.AssetType;
		AssetType? assetType2 = y?.AssetType;
		if ((assetType.GetValueOrDefault() == assetType2.GetValueOrDefault()) & (assetType != null == (assetType2 != null)))
		{
			return x?.Name == y?.Name;
		}
		return false;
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
