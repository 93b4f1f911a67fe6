/// <summary>
/// Has one game type, FindAndSeek, which is zero and so the default value.
/// </summary>
public enum GameType
{
	FindAndSeek
}
