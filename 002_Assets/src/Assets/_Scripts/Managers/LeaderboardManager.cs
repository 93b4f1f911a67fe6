/*
 * Holds one page of leaderboard results and its score rows. The string properties leaderboard and
 * period convert between enum names and the typed LeaderBoard and Period values.
 */
using UnityEngine;
using LitJson;
using static SocialNetworking;

public class LeaderboardPage {
	public int current_page;
	public int total_pages;
	public HighScore[] values;
	
	public string leaderboard {
		get { return LeaderBoard.ToString(); }
		// Enum.Parse is case-sensitive here and throws if the text names no HallOfFameType member;
		// the period setter behaves the same way for HallOfFamePeriod.
		set { LeaderBoard = (HallOfFameType) System.Enum.Parse(typeof(HallOfFameType), value); }
	}
	
	public string period {
		get { return Period.ToString(); }
		set { Period = (HallOfFamePeriod) System.Enum.Parse(typeof(HallOfFamePeriod), value); }
	}
	
	public HallOfFameType LeaderBoard { get; private set; }
	public HallOfFamePeriod Period { get; private set; }
}

public class HighScore {
	public int member; // Character Id
	public string display_name;
	public int rank;
	public double assignment_score;
	public double treasure_score;
	public double xp_score;
	public string config;
}
