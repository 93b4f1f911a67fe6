/*
 * Public hint calls pass straight through to abstract handlers that each HUD subclass must
 * implement, with the hint count forwarded unchanged.
 */
using UnityEngine;

public abstract class GameHUDComponent : MonoBehaviour
{
	protected abstract void OnUseHint();
	protected abstract void OnUseTripleHint();
	protected abstract void OnUseHints(int numHints);

	public void UseHint()
	{
		this.OnUseHint();
	}

	public void UseTripleHint()
	{
		this.OnUseTripleHint();
	}

	public void UseHints(int numHints)
	{
		this.OnUseHints(numHints);
	}
	
	public void RemoveRandomItems(int numItems)
	{
	}
}
