/*
 * Stores per-level progress in PlayerPrefs as the name of a CompletedState, under "LEVEL_" plus
 * the level name, and a global unlock-all flag under "DATA_UnlockAllLevels". The ID overloads map
 * IDs to names through LevelInfo. Unlocking depends on how many levels count as completed.
 */
using UnityEngine;

public class ProgressMeownager {
  public enum CompletedState { Not, TimeTravelerNeeded, TimeTravelerDone, NormalDone }

  public static bool GetLevelCompleted(int levelID, CompletedState completedState) => GetLevelCompleted(LevelInfo.GetLevelName(levelID), completedState);
  public static bool GetLevelCompleted(string levelName, CompletedState completedState) {
    // Compares against the stored name, so a level with no saved entry matches only Not.
    return completedState.ToString() == PlayerPrefs.GetString("LEVEL_" + levelName, CompletedState.Not.ToString());
  }

  /// <summary>
  /// Get the number of completed normal levels
  /// </summary>
  public static int GetCompletedLevelsCount() {
    int completedCount = 0;
    foreach (string name in LevelInfo.GetLevelNames()) {
      // Every state except Not counts, so a level that still awaits its time traveler is counted
      // as done.
      if (GetLevelCompleted(name, CompletedState.NormalDone) || 
            GetLevelCompleted(name, CompletedState.TimeTravelerNeeded) || 
            GetLevelCompleted(name, CompletedState.TimeTravelerDone)) {
        completedCount++;
      }
    }
    return completedCount;
  }

  public static bool GetUnlocked(int levelID) {
    if (levelID == 0) { return true; }
    if (PlayerPrefs.GetString("DATA_UnlockAllLevels", "false") == "true") {
      return true;
    }
    // Unlocks up to the completed count plus the lookahead: with 2 levels done, lookahead 1
    // unlocks IDs up to 3; with 5 done, IDs up to 7.
    int lookahead = 2;
    int unlockedCountNotLookaheaded = GetCompletedLevelsCount();
    if (unlockedCountNotLookaheaded <= 2) {
      lookahead = 1;
    }
    return levelID <= unlockedCountNotLookaheaded + lookahead;
  }

  public static bool GetAllLevelsUnlocked() {
    return PlayerPrefs.GetString("DATA_UnlockAllLevels", "false") == "true";
  }

  public static void SetLevelCompleted(int levelID, CompletedState completedState) => SetLevelCompleted(LevelInfo.GetLevelName(levelID), completedState);
  public static void SetLevelCompleted(string levelName, CompletedState completedState) {
    // Keeps a later TimeTravelerNeeded from overwriting a recorded TimeTravelerDone; every other
    // state overwrites, so NormalDone can replace TimeTravelerDone.
    if ((completedState == CompletedState.TimeTravelerNeeded) && PlayerPrefs.GetString("LEVEL_" + levelName, CompletedState.Not.ToString()) == CompletedState.TimeTravelerDone.ToString()) {
      // Time traveler already completed, ignore
      return;
    }
    PlayerPrefs.SetString("LEVEL_" + levelName, completedState.ToString());
    PlayerPrefs.Save();
  }

  public static void UnlockAllLevels() {
    PlayerPrefs.SetString("DATA_UnlockAllLevels", "true");
    Debug.Log("<color=#44ff77>Unlocked all levels.</color>");
  }
  
  public static void DeleteAllData() {
    // Removes every PlayerPrefs key, not only the level and unlock keys.
    PlayerPrefs.DeleteAll();
    Debug.Log("<color=#FF1133>Deleted all save data.</color>");
  }
}
