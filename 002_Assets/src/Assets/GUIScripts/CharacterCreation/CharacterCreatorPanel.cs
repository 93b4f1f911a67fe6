/*
 * Holds one scrolling list of icons: Initialize sets the title, loads every Material under a
 * Resources path and builds one item per material, tagged with the material name.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterCreatorPanel : MonoBehaviour
{
	public CharacterPanelItem itemPrefab;
	public Scroller scroller;
	public TextProcessor title;
	public List<CharacterPanelItem> items;
	
	// Use this for initialization
	void Awake()
	{
		items = new List<CharacterPanelItem>(20);
	}
	
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void Initialize(string path, string titleString, string option)
	{
		title.OnSetText (titleString);
		Material[] iconMaterials = System.Array.ConvertAll(Resources.LoadAll(path, typeof(Material)), x => (Material)x);
		
		buildButtons(iconMaterials);
		
		scroller.OnUpdate(true);
	}
	
	
	
	/// <summary>
	/// A material named none is swapped to the front so that choice comes first, and the items are
	/// then rebuilt from scratch.
	/// </summary>
	private void buildButtons(Material[] iconMaterials)
	{
		if(iconMaterials.Length > 0)
		{
			int noneIndex = System.Array.FindIndex(iconMaterials, x => x.name == "none");
			if(noneIndex >= 0)
			{
				Material mat = iconMaterials[noneIndex];
				iconMaterials[noneIndex] = iconMaterials[0];
				iconMaterials[0] = mat;
			}
		}
		
		items.Clear();
		foreach(Material m in iconMaterials)
		{
			
			CharacterPanelItem newItem = (CharacterPanelItem)Instantiate(itemPrefab);
			
			newItem.ownerOfMaterialToSet.material = m;
			newItem.optionTag = m.name;
			
			scroller.OnAddEntry(newItem.gameObject);
			items.Add(newItem);
		}
	
	}
}
