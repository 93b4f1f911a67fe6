// Written for the missing FaeBoostManager from its callers: the Energy Booster (fae boost) keeps energy full for a while once bought.
using UnityEngine;

public class FaeBoostManager : MonoBehaviour
{
	private const string BOOST_END_KEY = "FAE_BOOST_END";
	private const string BOOST_ITEM = "Energy Booster";

	public uint boostDuration = 3600;

	private static FaeBoostManager instance;

	public static FaeBoostManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	private uint BoostEnd
	{
		get
		{
			uint end;
			uint.TryParse(AccountStateManager.Instance.GetEntry(BOOST_END_KEY, "0"), out end);
			return end;
		}
	}

	private bool Running
	{
		get { return BoostEnd > TimeManager.Instance.getCurrentServerTime(); }
	}

	// The running boost's time left, else the length of the boost on offer (the menu closes when its timer runs out).
	public float GetTimeLeft()
	{
		return Running ? BoostEnd - TimeManager.Instance.getCurrentServerTime() : boostDuration;
	}

	// Hide the booster button while a boost runs.
	public bool DisplayButton()
	{
		return !Running;
	}

	// Buys the booster with gems; false (and the buy menu) when the player can't pay.
	public bool PurchaseFaeBoost()
	{
		Item booster = DefinitionLoader.Instance.GetItem(BOOST_ITEM, true);
		int cost = (booster != null && booster.gemCost != null) ? booster.gemCost.Value : 0;
		if (PlayerManager.Instance.Gems < cost)
		{
			Instantiate(Resources.Load("Menus/BuyMenu/BuyMenu"));
			return false;
		}
		PlayerManager.Instance.Gems -= cost;
		RedeemFaeBoost();
		return true;
	}

	public void RedeemFaeBoost()
	{
		uint start = System.Math.Max(TimeManager.Instance.getCurrentServerTime(), BoostEnd);
		AccountStateManager.Instance.AddEntry(BOOST_END_KEY, (start + boostDuration).ToString(), true);
		FillEnergy();
	}

	void Update()
	{
		if (TimeManager.Instance != null && AccountStateManager.Instance != null && CharacterManager.Instance != null && Running)
		{
			FillEnergy();
		}
	}

	private void FillEnergy()
	{
		if (PlayerManager.Instance.CurrentEnergy < PlayerManager.Instance.MaxEnergy)
		{
			PlayerManager.Instance.CurrentEnergy = PlayerManager.Instance.MaxEnergy;
		}
	}
}
