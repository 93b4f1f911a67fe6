/*
 * Holds the data for one enemy encounter and starts apprehension from it. EnemyInfo bundles combat
 * stats with an optional character and picks an icon from either. Start fills the info unless
 * setWithInitializer is set, in which case whatever Initialize stored is kept. A click stores the
 * info in ApprehensionManager and opens the apprehension menu, while forced combat stores it and
 * loads the Apprehension scene directly.
 */
using UnityEngine;

[System.Serializable]
public class EnemyInfo 
{
    public string uniqueIdentifier;
    public CombatInfo myCombatInfo;
    public Character myCharacter;

    public EnemyInfo () { }

    public Texture2D GetIcon()
    {
        if (myCharacter != null)
        {
            return myCharacter.GetIcon();
        }

        // Without a character, the icon resource is named by the identifier's text before its
        // first underscore, e.g. "wolf_3" loads Enemies/Icons/wolf; an identifier with no
        // underscore is used whole.
        return Resources.Load("Enemies/Icons/" + uniqueIdentifier.Split('_')[0]) as Texture2D;
    }

}

public class EnemyController : MonoBehaviour 
{
    public bool setWithInitializer;
    public string enemyType;
    private string OldEnemyType;

    public EnemyInfo myEnemyInfo;

    public NPCController myNPCController;

    public Animation apprehensionPing;

    void Start()
    {
        if (!setWithInitializer)
        {
            OldEnemyType = enemyType;
            // Replaces the combat info on the serialized EnemyInfo with the definition for
            // enemyType.
            myEnemyInfo.myCombatInfo = DefinitionLoader.Instance.GetCombatInfo(enemyType, true);
            if (myNPCController != null)
            {
                myEnemyInfo.myCharacter = myNPCController.myCharacter;

                // Forced combat can begin as soon as this enemy starts, before any click.
                if (QuestManager.Instance.CharacterShouldForceCombat(myEnemyInfo.myCharacter))
                {
                    StartForcedCombat();
                }
            }
        }

    }

    public void Initialize(string enemyType, EnemyInfo info)
    {
        this.enemyType = enemyType;
        myEnemyInfo = info;
    }

    protected void OnGUIButtonClicked(GUIButton b)
    {
        ApprehensionManager.Instance.returnLocation = Application.loadedLevelName;
        ApprehensionManager.Instance.activeEnemyInfo = myEnemyInfo;
        Instantiate(Resources.Load("Menus/ApprehensionMenu") as GameObject);

    }

    /// <summary>
    /// Apprehend this character right away, topping up energy if needed.
    /// </summary>
    public void StartForcedCombat()
    {
        // Tops energy up to 10, the same minimum FightInfoFiller checks before it loads the
        // Apprehension scene.
        if (PlayerManager.Instance.CurrentEnergy < 10)
        {
            PlayerManager.Instance.CurrentEnergy = 10;
        }

        ApprehensionManager.Instance.returnLocation = Application.loadedLevelName;
        ApprehensionManager.Instance.activeEnemyInfo = myEnemyInfo;
        SceneManager.Instance.OnLoadScene("Apprehension", true, false, false);
    }
}
