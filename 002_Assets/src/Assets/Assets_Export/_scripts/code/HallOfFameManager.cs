/*
 * Tracks the player's all-time and weekly totals of treasures, XP and completed assignments for
 * the hall of fame. Each total only goes up: a property setter keeps a higher value, adds the
 * increase to the matching weekly total, and saves both to PlayerStateManager. OnDefinitionsLoaded
 * reads the saved totals, and GetStatsForPeriod then builds the data that is posted for either
 * period. WeeklyReset sets only the weekly totals back to zero.
 */
using System.Collections;
using UnityEngine;
using System;

public class HallOfFameManager : MonoBehaviour
{
    private static HallOfFameManager _instance;

    public static HallOfFameManager Instance
    {
        get { return _instance; }
    }
    private int treasures;
    public int Treasures
    {
        get { return treasures;}
        set {
            // Values at or below the current total are ignored. Before OnStateLoaded, the increase
            // is kept in memory only, with no weekly credit and no save.
            int change = value - treasures;
            if (change > 0) {
                treasures = treasures + change;
                if (isPlayerStateReady) {
                    weeklyStats.Treasures = weeklyStats.Treasures + change;
                    PlayerStateManager.Instance.AddEntry("TREASURES", value.ToString(), false);
                }
            }
        }
    }

    private int completedAssignments;
    public int CompletedAssignments
    {
        get { return completedAssignments;}
        set {
            // Unlike Treasures, this setter does not check isPlayerStateReady; it credits the
            // weekly total and saves straight away.
            int change = value - completedAssignments;
            if (change > 0) {
                completedAssignments = value;
                weeklyStats.CompletedAssignments = weeklyStats.CompletedAssignments + change;
                PlayerStateManager.Instance.AddEntry("COMPLETED_ASSIGNMENTS", value.ToString(), false);
            }
        }
    }

    private int currentXP;
    public int CurrentXP
    {
        get { return currentXP; }
        set {
            int change = value - currentXP;
            if (change > 0) {
                currentXP = value;
                weeklyStats.CurrentXP = weeklyStats.CurrentXP + change;
                PlayerStateManager.Instance.AddEntry("XP", currentXP.ToString(), false);
            }
        }
    }
    private int id;
    private string display_name;

    /// <summary>
    /// Each setter saves its value under a WEEKLY_ key at once, so any assignment, including reset,
    /// writes to player state.
    /// </summary>
    public class WeeklyStats
    {
        private int treasures;
        public int Treasures
        {
            get { return treasures;}
            set {
                treasures = value;
                PlayerStateManager.Instance.AddEntry("WEEKLY_TREASURES", value.ToString(), false);
            }
        }
        private int currentXP;
        public int CurrentXP
        {
            get { return currentXP; }
            set {
                currentXP = value;
                PlayerStateManager.Instance.AddEntry("WEEKLY_XP", value.ToString(), false);
            }
        }

        private int completedAssignments;
        public int CompletedAssignments
        {
            get { return completedAssignments;}
            set {
                completedAssignments = value;
                PlayerStateManager.Instance.AddEntry("WEEKLY_COMPLETED_ASSIGNMENTS", value.ToString(), false);
            }
        }


        /// <summary>
        /// Sets the backing fields directly so that loading does not write the values back. Each
        /// field defaults to 0 when nothing is saved.
        /// </summary>
        public void OnDefinitionsLoaded() {
            treasures = 0;
            currentXP = 0;
            completedAssignments = 0;
            treasures = int.Parse(PlayerStateManager.Instance.GetEntry("WEEKLY_TREASURES", treasures.ToString()));
            currentXP = int.Parse(PlayerStateManager.Instance.GetEntry("WEEKLY_XP", currentXP.ToString()));
            completedAssignments = int.Parse(PlayerStateManager.Instance.GetEntry("WEEKLY_COMPLETED_ASSIGNMENTS", completedAssignments.ToString()));
        }
        public void reset() {
            // The chained assignment runs all three setters, so each of the three keys is saved as
            // "0".
            Treasures = CurrentXP = CompletedAssignments = 0;
        }
    }
    WeeklyStats weeklyStats;

    bool isPlayerStateReady = false;

    public void Awake()
    {
        _instance = this;
        weeklyStats = new WeeklyStats();
    }
    public void OnStateLoaded()
    {
        isPlayerStateReady = true;
    }
    public void OnEarlyDefinitionsLoaded() {
        // Treasures earned from here until OnDefinitionsLoaded build up from zero and are then
        // added to the saved total.
        treasures = 0;
    }
    public void OnDefinitionsLoaded()
    {
        weeklyStats.OnDefinitionsLoaded();
        // Example: 3 treasures earned before loading and 10 saved. The field is set to 10, and
        // then the setter receives 13, sees a change of 3 and saves "13".
        int tmpTreasures = treasures;
        treasures = int.Parse(PlayerStateManager.Instance.GetEntry("TREASURES", treasures.ToString()));
        Treasures = treasures + tmpTreasures;
        // Credits the treasures earned before loading to the weekly total as well.
        weeklyStats.Treasures = weeklyStats.Treasures + tmpTreasures;
        currentXP = int.Parse(PlayerStateManager.Instance.GetEntry("XP", currentXP.ToString()));
        completedAssignments = int.Parse(PlayerStateManager.Instance.GetEntry("COMPLETED_ASSIGNMENTS", completedAssignments.ToString()));
        // The id and name stay at their defaults until this runs, and GetStatsForPeriod and
        // DownloadUserPage use them.
        id = PlayerManager.Instance.CharacterID;
        display_name = PlayerManager.Instance.Username;
    }
    public void ReportHOFProgress()
    {
        WebRequestManager.Instance.PostHallOfFameProgress(HallOfFamePeriod.alltime);
        WebRequestManager.Instance.PostHallOfFameProgress(HallOfFamePeriod.weekly);
    }

    public Hashtable GetStatsForPeriod(HallOfFamePeriod period) {
        Hashtable data = new Hashtable();
        data.Add("id",id);
        data.Add("display_name", display_name);
        data.Add("config",CharacterManager.Instance.PlayerConfiguration.ToString());
        // Any period other than alltime reports the weekly totals.
        if (period == HallOfFamePeriod.alltime) {
            data.Add("xp",currentXP);
            data.Add("treasure",treasures);
            data.Add("assignment",completedAssignments);
        } else {
            data.Add("xp",weeklyStats.CurrentXP);
            data.Add("treasure",weeklyStats.Treasures);
            data.Add("assignment",weeklyStats.CompletedAssignments);
        }
        return data;
    }

    public void DownloadUserPage(HallOfFameType type, int pageSize, Action<object> callback) {
        // Requests the page that contains this player's id, using the id read in
        // OnDefinitionsLoaded.
        WebRequestManager.Instance.GetHallofFamePageForUser(id, type, pageSize, callback, null);
    }

    public void WeeklyReset()
    {
        weeklyStats.reset();
    }
}
