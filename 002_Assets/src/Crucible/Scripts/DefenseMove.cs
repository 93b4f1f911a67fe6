/*
 * Resolves an enemy attack prompt: a successful press blocks it, while a failed press or an
 * expired timer hits the player for the move's damage.
 */
using UnityEngine;

public class EnemyAttackPrefab : AttackPrefab {
	protected override void ButtonClicked(bool success) {
        if (success)
		    CombatManager.Instance.PlayerBlock(myMoveName);
        else
            CombatManager.Instance.PlayerGotHit(myDamage, myMoveName);
        Debug.Log("Success: " + success);
	}

	protected override void TimerExpired() {
        CombatManager.Instance.PlayerGotHit(myDamage, myMoveName);
	}
}
