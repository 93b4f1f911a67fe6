// Written for the missing ApprehensionManager from its callers: the enemies of the current area and the fight under way.
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class ApprehensionManager : MonoBehaviour
{
	/// <summary>
	/// A scene singleton: Awake stores this object in instance, so Instance is null until some
	/// ApprehensionManager has woken and then points at the last one to wake.
	/// </summary>
	private static ApprehensionManager instance;

	public static ApprehensionManager Instance
	{
		get { return instance; }
	}

	// the enemy being fought, and the scene to go back to afterwards
	public EnemyInfo activeEnemyInfo;
	public string returnLocation = string.Empty;

	/// <summary>
	/// enemiesInArea and enemySpawnIndices are parallel lists: entry i of one is the spawn point of
	/// entry i of the other. GoLocationArea adds to both and DefeatCurrentEnemy removes the same
	/// index from both, which keeps them the same length.
	/// </summary>
	public List<EnemyInfo> enemiesInArea = new List<EnemyInfo>();
	public List<int> enemySpawnIndices = new List<int>();
	public string enemyTypeInArea = string.Empty;
	public int energyCost;

	private string currentLocationArea = string.Empty;

	void Awake()
	{
		instance = this;
	}

	// story enemies stay beaten for good, in the saved state
	private static string DefeatedKey(string uniqueIdentifier)
	{
		// For the identifier "wolf_1" the key is "ENEMY_wolf_1_DEFEATED".
		return "ENEMY_" + uniqueIdentifier + "_DEFEATED";
	}

	public bool EnemyIsDefeated(string uniqueIdentifier)
	{
		// Only the presence of the key counts here; the stored value is never read.
		return PlayerStateManager.Instance.ContainsEntry(DefeatedKey(uniqueIdentifier));
	}

	public void DefeatCurrentEnemy()
	{
		if (activeEnemyInfo == null)
		{
			return;
		}
		// If the active enemy is not in the area list (IndexOf gives -1), nothing is removed.
		// activeEnemyInfo itself stays set in every case.
		int index = enemiesInArea.IndexOf(activeEnemyInfo);
		if (index >= 0)
		{
			enemiesInArea.RemoveAt(index);
			enemySpawnIndices.RemoveAt(index);
		}
	}

	public void PermanemtlyDefeatCurrentEnemy()
	{
		if (activeEnemyInfo == null)
		{
			return;
		}
		// The key is written with saveNow true, so it is saved at once, before the enemy is taken
		// out of the area lists.
		PlayerStateManager.Instance.AddEntry(DefeatedKey(activeEnemyInfo.uniqueIdentifier), "true", true);
		DefeatCurrentEnemy();
	}

	public void GoLocationArea(string locationAreaName, int numSpawnPoints)
	{
		// re-going to an area keeps the enemies not yet beaten
		if (currentLocationArea == locationAreaName)
		{
			return;
		}

		// Everything is reset before the room lookup, so an area without a main room or enemy type
		// ends with empty lists and an energy cost of 0.
		currentLocationArea = locationAreaName;
		enemiesInArea.Clear();
		enemySpawnIndices.Clear();
		enemyTypeInArea = string.Empty;
		energyCost = 0;

		Room mainRoom = DefinitionLoader.Instance.GetRoom(locationAreaName + "-Main Room");
		if (mainRoom == null || string.IsNullOrEmpty(mainRoom.enemyType))
		{
			return;
		}
		enemyTypeInArea = mainRoom.enemyType;
		energyCost = mainRoom.enemyPenalty;

		int enemyCount = mainRoom.enemyMin;
		// Random.Range on ints excludes its upper bound, hence the +1: with min 2 and max 4 the
		// count is 2, 3 or 4. When min is not below max, the count is min.
		if (mainRoom.enemyMin < mainRoom.enemyMax)
		{
			enemyCount = UnityEngine.Random.Range(mainRoom.enemyMin, mainRoom.enemyMax + 1);
		}
		// The count is capped at the number of spawn points, so each enemy gets a different point.
		enemyCount = Mathf.Min(enemyCount, numSpawnPoints);

		List<int> spawnIndices = new List<int>();
		for (int i = 0; i < numSpawnPoints; ++i)
		{
			spawnIndices.Add(i);
		}
		int[] spawnIndicesArray = spawnIndices.ToArray();
		// Array.Sort(keys, items) reorders the index array by a random key per point, which
		// shuffles it. For example, with 3 points and keys 0.07, 0.01, 0.04 the order becomes 1,
		// 2, 0, and the first enemyCount indices are used.
		Array.Sort(spawnIndices.Select(x => UnityEngine.Random.Range(0f, 0.1f)).ToArray(), spawnIndicesArray);

		CombatInfo info = DefinitionLoader.Instance.GetCombatInfo(enemyTypeInArea, true);
		for (int i = 0; i < enemyCount; ++i)
		{
			EnemyInfo enemy = new EnemyInfo();
			// Type "Wolf", area "Forest" and i = 0 give "Wolf_Forest0:" followed by the server
			// time. The time keeps ids from one visit apart from those of a later one.
			enemy.uniqueIdentifier = enemyTypeInArea + "_" + currentLocationArea + i.ToString() + ":" + TimeManager.Instance.getCurrentServerTime().ToString();
			enemy.myCombatInfo = info;
			enemiesInArea.Add(enemy);
			enemySpawnIndices.Add(spawnIndicesArray[i]);
		}
	}
}
