/*
 * Base for ally screens. FillCharacterScreen shows a defined character's default-expression mesh,
 * name and reputation, wraps the character in a new Ally, passes that to FillAllyScreen, then
 * plays a random quip. FillAllyScreen stores the ally, fills in fae type, level and bonus details,
 * and starts deferred custom-model rendering for allies with a config. It calls the subclass hooks
 * showHireText and showCosts last, so they can rely on myAlly being set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class AllyMenu : MonoBehaviour
{
    protected Ally myAlly;

    public Transform characterMount;
    public Transform customCharacterMount;
    public Transform customNameplateMount;

    public GameObject customCharacterPrefab;
    public GameObject customCharacterNameplate;

    public TextProcessor faeTypeName;
    public Renderer faeTypeIcon;

    public TextMesh levelText;
    public TextMesh reputationText;
    
    public TextProcessor hireText;
    public GameObject coinIcon;
    public GameObject gemIcon;
    public TextMesh recruitCost;

    public Renderer bonusRenderer;
    public TextProcessor bonusText;
    public TextProcessor bonusDuration;
    public TextProcessor bonusPowerText;

    private GameObject background;
	
	public virtual void FillCharacterScreen(Character c)
    {
		GameObject characterEmotion = c.GetCharacterEmotion(Expression.Default);

        // A character without a default expression mesh still gets the rest of the screen filled.
        if (characterEmotion != null)
        {
            GameObject characterMesh = Instantiate(characterEmotion) as GameObject;
            characterMesh.transform.parent = characterMount;
            characterMesh.transform.localPosition = Vector3.zero;
        }
		
		CharacterInfo info = gameObject.GetComponentInChildren<CharacterInfo>() as CharacterInfo;
        Debug.Log("Setting name: " + c.displayName);
		info.SetNameExplicit(c.displayName);	
		reputationText.text = c.reputation.ToString();
		// This replaces myAlly with a fresh Ally built from the character.
		FillAllyScreen(new Ally(c));

        StartCoroutine(PlayQuipFor(c.GetBaseName()));
	}

    public void LoadBackground(string name)
    {
        GameObject goEnv = Resources.Load("Backgrounds/Prefabs/" + name) as GameObject;
        // If no prefab exists under that name, no background is made.
        if (goEnv == null) return;

        background = Instantiate(goEnv) as GameObject;
        Transform t = background.transform;
        t.parent = transform;
        // The background is parented under the menu, pushed 500 units along negative world z and
        // given the menu's rotation.
        t.position += new Vector3(0,0,-500);
        t.rotation = transform.rotation;
    }

    IEnumerator DeferredCharacterRendering()
    {
        yield return new WaitForEndOfFrame();

        if (myAlly.config != null)
        {
            // ForceUseOwnCharacterModel is switched on just before the custom model is created and
            // configured, and switched off again after the nameplate text is set.
            CharacterModel.ForceUseOwnCharacterModel = true;
            GameObject goCustomModel = Instantiate(customCharacterPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            goCustomModel.transform.parent = customCharacterMount;
            goCustomModel.transform.localPosition = Vector3.zero;
            goCustomModel.transform.localRotation = Quaternion.identity;
            goCustomModel.transform.localScale = Vector3.one;
            goCustomModel.GetComponent<CharacterModel>().SetConfiguration(myAlly.config);

            GameObject goNameplate = Instantiate(customCharacterNameplate) as GameObject;
            goNameplate.transform.parent = customNameplateMount;
            goNameplate.transform.localPosition = Vector3.zero;
            TextProcessor tp = goNameplate.GetComponentInChildren<TextProcessor>();
            tp.OnSetText(myAlly.displayName);
            CharacterModel.ForceUseOwnCharacterModel = false;
        }
    }

    IEnumerator PlayQuipFor(string characterName)
    {
        // After a 0.8 second delay, clips from the character's Given and Mission quip folders are
        // pooled and one is picked uniformly. With 3 and 2 files the index ranges from 0 to 4;
        // with no files, nothing plays.
        yield return new WaitForSeconds(0.8f);

        string path1 = "Sounds/Quips/" + characterName + "/Given";
        string path2 = "Sounds/Quips/" + characterName + "/Mission";

        List<string> results = new List<string>(15);
        results.AddRange(ResourcesManifest.Instance.GetFolderContentsFullPath(path1, false));
        results.AddRange(ResourcesManifest.Instance.GetFolderContentsFullPath(path2, false));
        Debug.Log("Paths: " + path1 + ", " + path2 + "\n" + string.Join("\n", results.ToArray()));

        if (results.Count > 0)
        {
            int index = Random.Range(0, results.Count);
            AudioClip toPlay = Resources.Load(results[index]) as AudioClip;
        
            SoundManager.Instance.PlayEffect(toPlay);
        }
    }
	
	public virtual void FillAllyScreen(Ally ally)
	{
        myAlly = ally;
		faeTypeName.OnSetText(ally.GetFaeTypeDisplayName());
		faeTypeIcon.material.mainTexture = Resources.Load("FaeType/"+ally.GetFaeTypeDisplayName()) as Texture2D;
		levelText.text = ally.level.ToString();

        if (ally.config != null)
        {
            StartCoroutine(DeferredCharacterRendering());
        }

		// Builds the recharge text from whole hours, minutes and seconds, leaving out zero parts.
		// 3725 seconds gives 1 hrs 2 mins 5 secs, 90000 seconds gives 25 hrs because TotalHours
		// folds days in, and 0 gives an empty string.
		System.TimeSpan t1 = System.TimeSpan.FromSeconds(ally.bonusRecharge);
	    string s1 = string.Join(string.Empty, new string[]
		{
			(int)t1.TotalHours > 0 ? ((int)t1.TotalHours).ToString() + " hrs " : string.Empty,
			t1.Minutes > 0 ? t1.Minutes.ToString() + " mins " : string.Empty, 
			t1.Seconds > 0 ? t1.Seconds.ToString() + " secs" : string.Empty, 
		});
		
        // An ally with a power shows that power's icon and amount, drops the percentage text and
        // reads as recurring with every; otherwise the bonus type's icon and percentage show for a
        // duration with for, and the power text is removed.
        if (ally.power != null)
        {
			bonusRenderer.material.mainTexture = ally.power.GetIcon();
			bonusPowerText.OnSetText("+" + ally.bonusAmount + " " + ally.power.name);
			Destroy(bonusText.gameObject);
			bonusDuration.OnSetText("every " + s1);
		}
        else
        {
			string iconPath = "BonusIcons/" + ally.bonus.ToString(); 
			bonusRenderer.material.mainTexture = Resources.Load(iconPath) as Texture2D;
			bonusText.OnSetText("+" + ally.bonusAmount + "% Bonus " + DefinitionLoader.IdentifierStringToDisplayName(ally.bonus.ToString()));
			bonusDuration.OnSetText("for " + s1);
			if (bonusPowerText != null)
			{
				Destroy(bonusPowerText.gameObject);
			}
		}

		// Story characters show no duration line.
		if (ally.isStoryCharacter)
		{
			bonusDuration.gameObject.SetActiveRecursively(false);
		}

        // The subclass hooks run last, after myAlly and the shared fields are set.
        showHireText();
        showCosts();
    }

    protected abstract void showCosts();
    protected abstract void showHireText();
	
	protected virtual void OnGUIButtonClicked(GUIButton b)
	{
        if (b.name == "btn_close")
        {
            MenuButtonClickSound.playButtonSound();
            Destroy(this.gameObject);
        }
	}
}
