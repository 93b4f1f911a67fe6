// Written for the missing RewardExplosionManager class from its callers: collects reward icons and bursts them on screen in sets of six.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Icons pile up in pendingItems until Explode, which empties the list into one rewardExplode
/// prefab per six icons.
/// </summary>
public class RewardExplosionManager : MonoBehaviour
{
	public static RewardExplosionManager Instance { get; private set; }

	private const int ITEMS_PER_EXPLOSION = 6;
	private List<Texture2D> pendingItems = new List<Texture2D>();
	private bool playSoundNext = false;

	void Awake()
	{
		Instance = this;
	}

	public bool ExplosionRequested
	{
		get { return pendingItems.Count > 0; }
	}

	public void AddExplosionItem(Texture2D icon)
	{
		// Null icons are dropped, so every batch holds real textures.
		if (icon != null)
		{
			pendingItems.Add(icon);
		}
	}

	public void AddExplosionItem(Item item)
	{
		if (item != null)
		{
			AddExplosionItem(item.GetIcon());
		}
	}

	public void AddExplosionItems(List<Texture2D> icons)
	{
		foreach (Texture2D icon in icons)
		{
			AddExplosionItem(icon);
		}
	}

	public void playSoundEffectOnNextRewardExplosion(bool play)
	{
		// The flag lasts for the next Explode only, which clears it.
		playSoundNext = play;
	}

	public void Explode(bool playSound)
	{
		if ((playSound || playSoundNext) && SoundManager.Instance != null)
		{
			SoundManager.Instance.PlayEffect(Resources.Load("Sounds/Effects/Gems and Coins/Purchase Item With Coins") as AudioClip);
		}
		playSoundNext = false;
		// Falls back to the main camera when there is no HUD. With neither, explosions spawn at
		// the world origin.
		Camera cam = HUDBase.Instance != null ? HUDBase.Instance.HUDCamera : Camera.mainCamera;
		int batch = 0;
		while (pendingItems.Count > 0)
		{
			// Batches are taken from the front in order, so 14 icons give batches of 6, 6 and 2.
			int count = Mathf.Min(ITEMS_PER_EXPLOSION, pendingItems.Count);
			List<Texture2D> items = pendingItems.GetRange(0, count);
			pendingItems.RemoveRange(0, count);
			Vector3 pos = cam != null ? cam.transform.position + cam.transform.forward * 500f : Vector3.zero;
			GameObject go = Instantiate(Resources.Load("Prefabs/rewardExplode"), pos, Quaternion.identity) as GameObject;
			RewardExplosion explosion = go != null ? go.GetComponent<RewardExplosion>() : null;
			if (explosion != null)
			{
				// Each later batch is pushed 10 units further along negative z: batch 0 gets 0,
				// batch 1 gets -10, batch 2 gets -20.
				explosion.SpawnCenterScreenItems(items, new Vector3(0f, 0f, -10f * batch));
			}
			batch++;
		}
	}
}
