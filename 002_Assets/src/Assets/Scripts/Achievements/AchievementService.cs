/*
 * Contract for an achievement backend: login and logout, unlocking and progress reporting, reset,
 * dashboard launch, syncing with local achievements, and reading names and the last error.
 */
using System.Collections.Generic;

public interface AchievementService
{
    bool LoggedIn
    {
        get;
    }
    
    void UnlockAchievement(Achievement ach);
    void LoadAchievements();
    void ResetAchievements();
    bool IsAchievementUnlocked(Achievement ach);
    void ProgressAchievement(Achievement ach, double percent);
    void Login(AchievementSystem.OnLogin onLogin);
    void LaunchDashboard();
    void Logout();
    void SyncWithLocalAchievements(List<LocalAchievement> localAchievements);
    string GetLastError();
    string GetAchievementName(Achievement ach);
}
