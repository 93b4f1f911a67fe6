/// <summary>
/// Declares four parameterless void actions for a social platform: login, logout, showing a
/// composer, and inviting friends.
/// </summary>
public interface SocialPlatform
{
	void Login();

	void Logout();

	void DisplayComposer();

	void InviteFriends();
}
