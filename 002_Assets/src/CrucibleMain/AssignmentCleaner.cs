/*
 * Finds the highest active assignment id below 10000 when the object wakes. If that id is listed
 * in disableOnAssignments, the whole GameObject is destroyed; otherwise only this component is
 * removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssignmentCleaner : MonoBehaviour {

    public int[] disableOnAssignments;

    private void Awake() {
        List<Assignment> assignments = QuestManager.Instance.getActiveAssignments();
        // With active ids 3, 7 and 10002, biggest ends at 7; with no id below 10000 it stays 0.
        int biggest = 0;
        foreach (Assignment assignement in assignments) {
            if (assignement.id >= 10000) continue;
            if (assignement.id > biggest) {
                biggest = assignement.id;
            }
        }
        Debug.Log(biggest);
        for (int i = 0; i < disableOnAssignments.Length; i++) {
            if (biggest == disableOnAssignments[i]) {
                Destroy(this.gameObject);
                return;
            }
        }
        Destroy(this);
    }
}
