/*
 * Indexes FaePowerSpec entries by power name and then by level; adding a second spec for the same
 * pair replaces the first.
 */
using System.Collections.Generic;

public class FaePowerSpecs
{
	private Dictionary<string, Dictionary<int, FaePowerSpec>> specs;

	public FaePowerSpecs()
	{
		specs = new Dictionary<string, Dictionary<int, FaePowerSpec>>();
	}

	public void AddSpec(FaePowerSpec spec)
	{
		if (!specs.ContainsKey(spec.power))
		{
			specs[spec.power] = new Dictionary<int, FaePowerSpec>();
		}
		specs[spec.power][spec.level] = spec;
	}

	public FaePowerSpec GetSpec(string power, int level)
	{
		// Level 0 reads as level 1; an unknown power or level throws KeyNotFoundException.
		if (level==0)
		{
			level = 1;
		}
		return specs[power][level];
	}
}
