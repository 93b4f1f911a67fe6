/*
 * Shows a character's display name on a TextProcessor, either looked up by name through
 * DefinitionLoader or set directly.
 */
using UnityEngine;

public class CharacterInfo : MonoBehaviour
{
    public TextProcessor displayName;
    private BaseCharacter myChar;

    private void Start()
    {
        if (myChar == null)
        {
            // Falls back to the object's name without the clone suffix, so "Guard(Clone)" is
            // looked up as "Guard".
            SetName(gameObject.name.Replace("(Clone)", string.Empty));
        }
    }

    public void SetName(string name)
    {
        myChar = DefinitionLoader.Instance.GetCharacter(name, false);
        if (myChar != null)
        {
            displayName.OnSetText(myChar.displayName);
        }
    }

    public void SetNameExplicit(string name)
    {
        displayName.OnSetText(name);
    }
}
