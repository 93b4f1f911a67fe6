// Written for the missing DailyNewsManager from its callers: shows the daily news definition once per new text.
using UnityEngine;

public class DailyNewsManager : MonoBehaviour
{
	/// <summary>
	/// Stores the last news text shown, so any change in the text counts as new news.
	/// </summary>
	private const string SEEN_KEY = "DAILY_NEWS_SEEN";

	private static DailyNewsManager instance;
	private GameObject newsPopup;

	public static DailyNewsManager Instance
	{
		get { return instance; }
	}

	public bool Showing
	{
		get { return newsPopup != null; }
	}

	void Awake()
	{
		instance = this;
	}

	public bool ShouldShowNews()
	{
		string news = DefinitionLoader.Instance.GetDailyNews();
		// Empty or missing news never shows.
		return !string.IsNullOrEmpty(news) && PlayerStateManager.Instance.GetEntry(SEEN_KEY, string.Empty) != news;
	}

	public void Show()
	{
		string news = DefinitionLoader.Instance.GetDailyNews();
		newsPopup = (GameObject)Instantiate(Resources.Load("Menus/DailyNewsMenu"));
		TextProcessor[] texts = newsPopup.GetComponentsInChildren<TextProcessor>();
		// With two or more text fields, the first takes the title and the second the body. A
		// single field gets only the body.
		if (texts.Length > 1)
		{
			texts[0].OnSetText(DefinitionLoader.Instance.GetDailyNewsTitle());
			texts[1].OnSetText(news);
		}
		else if (texts.Length == 1)
		{
			texts[0].OnSetText(news);
		}
		// Marked as seen as soon as it is shown, not when the popup closes.
		PlayerStateManager.Instance.AddEntry(SEEN_KEY, news);
	}
}
