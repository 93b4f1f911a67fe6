/*
 * Shows a fixed row of text slots that list the scene objects the player still has to find, and
 * keeps each slot tied to one object. A slot's GameObject name is its state: the linked object's
 * name while occupied, "*" while free. InitializeFindAndSeekList fills the slots and records
 * name-to-slot links. OnDiscoverSceneObject crosses a slot out, fades it and frees it, and
 * addNewObjectToList waits for such a freed slot to show a new object. The hint methods read the
 * occupied slot names, pick distinct ones at random and ask FindAndSeekGame for the matching scene
 * objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FindAndSeekHUDComponent : GameHUDComponent
{
    /// <summary>
    /// Slots in display order; each must carry a TextProcessor, and Component.name reads and writes
    /// this same GameObject name.
    /// </summary>
    public GameObject[] findAndSeekGameObjects;

    /// <summary>
    /// Parallel to findAndSeekGameObjects: index i in both arrays is the same slot.
    /// </summary>
    private TextProcessor[] findAndSeekFontResizers;
    /// <summary>
    /// Holds only occupied slots; Add throws on a name already present, so an object name can be
    /// linked once until CrossOut removes it.
    /// </summary>
    private Dictionary<string, TextProcessor> findAndSeekLinks = new Dictionary<string, TextProcessor>();

    void Awake()
    {
        findAndSeekFontResizers = new TextProcessor[findAndSeekGameObjects.Length];
        for (int i = 0; i < findAndSeekGameObjects.Length; ++i)
        {
            findAndSeekFontResizers[i] = findAndSeekGameObjects[i].GetComponent<TextProcessor>();
        }
    }

    /// <summary>
    /// Blanks every slot's text, so Awake must already have filled the cache.
    /// </summary>
    public void OnLoaded()
    {
        for (int i = 0; i < findAndSeekFontResizers.Length; ++i)
        {
            findAndSeekFontResizers[i].OnSetText(string.Empty);
        }
    }

    public void OnGUIButtonClicked(GUIButton b)
    {
        if (!b.name.StartsWith("fs_") && b.name.StartsWith("in_"))
        {
            
        }
    }

    /// <summary>
    /// Only the first min(object count, slot count) objects are shown and linked. Names lose their
    /// first three characters and turn underscores into spaces, so "fs_Red_Apple" shows as "Red
    /// Apple"; a name shorter than three characters makes Substring throw.
    /// </summary>
    public void InitializeFindAndSeekList(List<SceneObject> fsObjects)
    {
        for (int i = 0; i < Mathf.Min(fsObjects.Count, findAndSeekFontResizers.Length); ++i)
        {
            findAndSeekGameObjects[i].SetActiveRecursively(true);
            string actualName = fsObjects[i].name.Substring(3);
            actualName = actualName.Replace('_', ' ');
            findAndSeekGameObjects[i].name = fsObjects[i].name;
            findAndSeekFontResizers[i].OnSetText(actualName);
            // The trigger collider goes on the scene object itself, not on the slot.
            MeshCollider mc = fsObjects[i].gameObject.AddComponent<MeshCollider>();
            mc.isTrigger = true;
            findAndSeekLinks.Add(fsObjects[i].name, findAndSeekFontResizers[i]);
        }
        // With 8 slots and 5 objects, slots 5 to 7 are blanked and marked free; with more objects
        // than slots this loop does not run.
        for (int i = fsObjects.Count; i < findAndSeekFontResizers.Length; ++i)
        {
            findAndSeekFontResizers[i].OnSetText(string.Empty);
            findAndSeekFontResizers[i].name = "*";
        }
    }

    public void OnAddNewObjectToList(SceneObject sceneObject)
    {
        StartCoroutine(addNewObjectToList(sceneObject));
    }

    /// <summary>
    /// Polls every 0.1 s until some slot is named "*", and keeps polling for as long as the
    /// coroutine runs.
    /// </summary>
    private IEnumerator addNewObjectToList(SceneObject sceneObject)
    {
        int emptyIndex = -1;
        Debug.Log("Adding new object to list: " + sceneObject.name);
        while (emptyIndex == -1)
        {
            for (int i = 0; i < findAndSeekFontResizers.Length; ++i)
            {
                Debug.Log("List Entry " + i + " = " + findAndSeekFontResizers[i].name);
                if (findAndSeekFontResizers[i].name == "*")
                {
                    emptyIndex = i;
                    break;
                }
            }

            if (emptyIndex == -1)
            {
                yield return new WaitForSeconds(0.1f);
                Debug.Log("Looping");
            }
        }

        Debug.Log("Empty Index = " + emptyIndex);
        if (emptyIndex != -1)
        {
            string actualName = sceneObject.name.Substring(3);
            actualName = actualName.Replace('_', ' ');
            // The slot is claimed by name before the first yield, so a second pending add cannot
            // pick the same free slot.
            findAndSeekGameObjects[emptyIndex].name = sceneObject.name;
            MeshCollider mc = sceneObject.gameObject.AddComponent<MeshCollider>();
            findAndSeekLinks.Add(sceneObject.name, findAndSeekFontResizers[emptyIndex]);
            FadeOut fader = findAndSeekFontResizers[emptyIndex].gameObject.GetComponent<FadeOut>();
            // Unity makes a destroyed component compare equal to null, so this loop ends only once
            // the slot's FadeOut component has been destroyed.
            while (fader != null)
            {
                yield return new WaitForSeconds(0.05f);
            }
            // Samples the first child's animation at time 0, which clears the cross-out pose that
            // CrossOut played, before the new text fades in.
            GameObject go = findAndSeekFontResizers[emptyIndex].transform.GetChild(0).gameObject;
            go.SampleAnimation(go.animation.clip, 0f);
            findAndSeekFontResizers[emptyIndex].OnSetText(actualName);
            findAndSeekFontResizers[emptyIndex].gameObject.AddComponent<FadeIn>();
        }
    }

    public void OnDiscoverSceneObject(string objectName)
    {
        if (findAndSeekLinks.ContainsKey(objectName))
        {
            // The string overload passes objectName as the single object argument that CrossOut
            // takes.
            StartCoroutine("CrossOut", objectName);
        }
        else
        {
            Debug.LogWarning("trying to discover a non-existent object: " + objectName);
        }
    }

    /// <summary>
    /// Plays the slot's cross-out animation and waits 0.5 s. It then starts the fade-out, frees the
    /// slot by naming it "*" and drops the link, so the slot stays listed as occupied during that
    /// half second.
    /// </summary>
    private IEnumerator CrossOut(object obj)
    {
        string objectName = obj.ToString();
        findAndSeekLinks[objectName].transform.GetChild(0).animation.Play();
        yield return new WaitForSeconds(0.5f);
        findAndSeekLinks[objectName].gameObject.AddComponent<FadeOut>();
        findAndSeekLinks[objectName].gameObject.name = "*";
        findAndSeekLinks.Remove(objectName);
        yield break;
    }

    protected override void OnUseHint()
    {
        SceneObject so = GetRandomFindAndSeekObject();
        // Hints play only while the active HUD is a GameHUD.
        if (so != null && HUDBase.Instance is GameHUD)
        {
            so.OnPlayHintEffect("hint_particle");
        }
    }

    protected override void OnUseTripleHint()
    {
        // May return fewer than three objects when fewer slots are occupied.
        List<SceneObject> somelist = GetRandomFindAndSeekObjectList(3);
        foreach (SceneObject so in somelist)
        {
            so.OnPlayHintEffect("hint_particle");
        }
    }
    protected override void OnUseHints(int numHints)
    {
        List<SceneObject> somelist = GetRandomFindAndSeekObjectList(numHints);
        foreach (SceneObject so in somelist)
        {
            so.OnPlayHintEffect("hint_particle");
        }
    }

    public SceneObject GetRandomFindAndSeekObject()
    {
        // Null when no slot is occupied.
        List<SceneObject> list = GetRandomFindAndSeekObjectList(1);
        return list.Count > 0 ? list[0] : null;
    }

    //returns min(num, FindAndSeekObjectList.count)
    public List<SceneObject> GetRandomFindAndSeekObjectList(int num)
    {
        List<string> tempObjects = new List<string>();
        for (int i = 0; i < findAndSeekFontResizers.Length; ++i)
        {
            if (findAndSeekFontResizers[i].name != "*")
            {
                tempObjects.Add(findAndSeekFontResizers[i].name);
            }
        }

        // Clamps the request to the occupied count; a num of zero or less returns an empty list.
        num = Mathf.Min(tempObjects.Count, num);
        List<SceneObject> returnList = new List<SceneObject>();
        for (int i = 0; i < num; ++i)
        {
            // Random.Range with ints excludes its upper bound, and the removal below keeps picks
            // distinct: 4 names and num 3 give 3 different objects.
            int index = Random.Range(0, tempObjects.Count);
            returnList.Add(FindAndSeekGame.Instance.OnGetSceneObject(tempObjects[index]));
            tempObjects.RemoveAt(index);
        }
        return returnList;
    }

    /// <summary>
    /// Matches a slot by its name and returns Vector3.zero when none matches; passing "*" returns
    /// the first free slot.
    /// </summary>
    public Vector3 GetLocationOfItemName(string name)
    {
        foreach (TextProcessor tp in findAndSeekFontResizers)
        {
            if (tp.name == name) return tp.transform.position;
        }
        return Vector3.zero;
    }
}
