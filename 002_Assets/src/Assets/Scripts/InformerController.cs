/*
 * In informer mode a click clears any tutorial and opens the interrogation menu only while the
 * player lacks the item named interrogationName. Other modes use the NPC click handling.
 */
using UnityEngine;

public class InformerController : NPCController 
{
    public string interrogationName;

    protected override void OnGUIButtonClicked(GUIButton b)
    {
        if (myCharacter.mode == CharacterMode.Informer)
        {
            TutorialManager.Instance.OnClearTutorial();
            if (!InventoryManager.Instance.HasItem(interrogationName))
            {
                GameObject gob = Instantiate(Resources.Load("Menus/InterrogationMenu") as GameObject) as GameObject;
                ConversationSystem conv = gob.GetComponent<ConversationSystem>();
                conv.Initialize(interrogationName);
            }
        }

        else
        {
            base.OnGUIButtonClicked(b);
        }
    }
}
