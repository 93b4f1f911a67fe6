/*
 * Base component: subclasses report their GameType and may override an empty scene-load hook.
 */
using UnityEngine;

public abstract class GameBase : MonoBehaviour
{
	public abstract GameType GetGameType();

	public virtual void OnSceneLoaded()
	{
	}
}
