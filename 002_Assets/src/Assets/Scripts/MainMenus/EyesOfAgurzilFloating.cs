/*
 * Once a second, shows every child of this object while assignment 56 is Available or Accepted and
 * hides them otherwise; the poll starts in Start and never stops.
 */
using UnityEngine;
using System.Collections;

public class EyesOfAgurzilFloating : MonoBehaviour {
	Assignment relevantAssignment;
	
	// Use this for initialization
	void Start () {
		relevantAssignment =  DefinitionLoader.Instance.GetAssignment(56);
		StartCoroutine("PollForStatus");
	}
	
	IEnumerator PollForStatus()
	{
		while (true)
		{
			if ( relevantAssignment.status == QuestStatus.Available || relevantAssignment.status == QuestStatus.Accepted) {
				foreach (Transform t in transform){
					t.gameObject.SetActive(true);
				}
			}
			else{
				foreach (Transform t in transform){
					t.gameObject.SetActive(false);
				}
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	
}
