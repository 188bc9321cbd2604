using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace DORRENO.Revit.ModelChecker.MCCommands;

public class MatCompare : IEqualityComparer<Material>
{
	public bool Equals(Material x, Material y)
	{
		int? integerValue = x?.Id.IntegerValue;
		int? integerValue2 = y?.Id.IntegerValue;
		return (integerValue.GetValueOrDefault() == integerValue2.GetValueOrDefault()) & (integerValue != null == (integerValue2 != null));
	}

	public int GetHashCode(Material obj)
	{
		return obj?.Id.IntegerValue ?? 0;
	}
}
