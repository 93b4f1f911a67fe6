// Written for the missing ComplexGuiUtilities class from its callers: GUI helper functions.
using UnityEngine;

public static class ComplexGuiUtilities
{
	public static string GetHierarchyName(GameObject go)
	{
		if (go == null)
		{
			return "null";
		}
		string name = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
		{
			name = t.name + "/" + name;
		}
		return name;
	}
}
