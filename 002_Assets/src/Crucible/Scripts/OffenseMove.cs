/*
 * Resolves a player attack prompt: a successful press lands the move's damage, while a failed
 * press or an expired timer reports the attack as unsuccessful.
 */
using UnityEngine;

public class PlayerAttackPrefab : AttackPrefab {
	protected override void ButtonClicked(bool success) {
        if (success)
		    CombatManager.Instance.PlayerAttackSuccessful(myDamage, myMoveName);
        else
            CombatManager.Instance.PlayerAttackUnsuccessful(myMoveName);
        Debug.Log("Success: " + success);
	}
	
	protected override void TimerExpired() {
        CombatManager.Instance.PlayerAttackUnsuccessful(myMoveName);
	}
}
