/// <summary>
/// Names characters; its only member, Trick, is explicitly zero and so is also the default value.
/// </summary>
public enum Characters
{
	Trick = 0
}
