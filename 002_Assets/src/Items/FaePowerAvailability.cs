/*
 * Lists the power names a FaeType offers at levels 1, 2, 5, 10 and 15. getPowersForLevel returns
 * the matching list, which stays null until assigned, and a new empty list for any other level.
 */
using System.Collections.Generic;

public class FaePowerAvailability
{
	public FaeType type;

	public List<string> level01Powers;
	public List<string> level02Powers;
	public List<string> level05Powers;
	public List<string> level10Powers;
	public List<string> level15Powers;

	public List<string> getPowersForLevel(int level)
	{
		switch (level)
		{
			case 1: return level01Powers;
			case 2: return level02Powers;
			case 5: return level05Powers;
			case 10: return level10Powers;
			case 15: return level15Powers;
		}
		return new List<string>();
	}
}
