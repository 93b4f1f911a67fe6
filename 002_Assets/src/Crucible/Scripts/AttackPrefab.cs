// Written for the missing AttackPrefab from its callers (CombatManager, EnemyAttackPrefab, PlayerAttackPrefab).
using UnityEngine;

public class AttackPrefab : MonoBehaviour {
	public string myMoveName = string.Empty;
	public int myDamage;
	public bool paused = false;

	private float duration;
	private float timer;
	private bool running = false;

	public void StartAttack(float time, int damage, string moveName) {
		duration = time;
		myDamage = damage;
		myMoveName = moveName;
		timer = 0f;
		running = true;
	}

	void Update() {
		if (!running || paused) {
			return;
		}
		timer += Time.deltaTime;
		if (timer >= duration) {
			running = false;
			TimerExpired();
			Destroy(gameObject);
		}
	}

	// A tap on the attack itself lands it.
	void OnMouseDown() {
		Finish(true);
	}

	// A tap on the fight area away from the attacks misses it.
	public void ButtonMissed() {
		Finish(false);
	}

	private void Finish(bool success) {
		if (!running) {
			return;
		}
		running = false;
		ButtonClicked(success);
		Destroy(gameObject);
	}

	protected virtual void ButtonClicked(bool success) {
	}

	protected virtual void TimerExpired() {
	}
}
