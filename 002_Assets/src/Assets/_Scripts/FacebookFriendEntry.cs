// Written for the missing FacebookFriendEntry from its callers: one Facebook friend as the friends list reports it.
public class FacebookFriendEntry
{
	public string id;
	public string name;
	public string displayName;

	public FacebookFriendEntry(string id, string name, string username)
	{
		this.id = id;
		this.name = name;
		displayName = string.IsNullOrEmpty(name) ? username : name;
	}
}
