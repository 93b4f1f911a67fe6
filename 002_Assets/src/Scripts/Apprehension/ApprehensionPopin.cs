/*
 * Pop-in for an apprehension. Start shows the energy cost and the number of enemies in the area
 * from ApprehensionManager, plus the first enemy's icon when there is one, and a click on any
 * button plays the apprehension ping on every EnemyController in the scene that has one.
 */
using UnityEngine;

public class ApprehensionPopin : MonoBehaviour {

	public TextProcessor penaltyText;
	public TextProcessor enemyCountText;
	public Renderer enemyTypeIndicator;
	
	// Use this for initialization
	void Start ()
    {
		penaltyText.OnSetText("+" + ApprehensionManager.Instance.energyCost.ToString());
		enemyCountText.OnSetText("x" + ApprehensionManager.Instance.enemiesInArea.Count);
		if (ApprehensionManager.Instance.enemiesInArea.Count > 0)
        {
			enemyTypeIndicator.material.mainTexture = ApprehensionManager.Instance.enemiesInArea[0].GetIcon();
		}
	}
	
    public void OnGUIButtonClicked(GUIButton b)
    {
        foreach (EnemyController ec in FindObjectsOfType(typeof(EnemyController)))
        {
            if (ec != null && ec.apprehensionPing != null) ec.apprehensionPing.Play();
        }
    }
}
