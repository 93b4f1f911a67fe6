/// <summary>
/// Lists four character modes, numbered 0 to 3 in order, so Ally is the default value.
/// </summary>
public enum CharacterMode
{
	Ally,
	MissionGiver,
	Enemy,
	Informer
}
