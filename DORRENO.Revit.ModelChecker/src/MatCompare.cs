/*
 * Compares materials only by the integer value of their element ids, so two objects for one
 * material are equal; null equals only null.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace DORRENO.Revit.ModelChecker.MCCommands;

public class MatCompare : IEqualityComparer<Material>
{
	public bool Equals(Material x, Material y)
	{
		return x?.Id.IntegerValue == y?.Id.IntegerValue;
	}

	public int GetHashCode(Material obj)
	{
		return obj?.Id.IntegerValue ?? 0;
	}
}
