/*
 * Shows a locked room's key as something to buy. The coin price is used when the key has one,
 * otherwise the gem price, each with its currency material. The buy button is hidden when the key
 * has neither.
 */
using UnityEngine;

public class LocationLockedBuyKey : LocationPrefabComponent 
{
    public TextProcessor buyPrice;
    public TextProcessor itemName;
    public TextProcessor lockedText;
    public Renderer itemIcon;
    public Renderer currencyIcon;
    public GameObject buyButtonRoot;

    public Material goldCoinMaterial;
    public Material gemMaterial;

    public override void SetupComponent(Room room)
    {
        Item key = room.key;
        itemName.OnSetText(key.name);
        itemIcon.material.mainTexture = key.GetIcon();
        if (key.coinCost != null)
        {
            buyPrice.OnSetText("" + key.coinCost);
            currencyIcon.material = goldCoinMaterial;
        }
        else if (key.gemCost != null)
        {
            buyPrice.OnSetText("" + key.gemCost);
            currencyIcon.material = gemMaterial;
        }
        else
        {
            buyButtonRoot.SetActiveRecursively(false);
        }
    }
}
