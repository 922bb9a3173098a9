/*
 * Drives a level-select button. Start is skipped for time-traveler buttons; otherwise it caches
 * the Button and, for levels above 0, the image's default sprite and color, then calls Refresh.
 * Refresh reads saved progress to wire the click handler, toggle the hover cursor, tint the image
 * and spawn an hourglass child. That child's LevelSelect is set up through InitTimeTraveler, so
 * its click loads the same level. Pointer enter and exit move, show or hide a shared selector
 * highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

public class LevelSelect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
  public static void LoadLevel(int levelID, bool timeTraveler) {
    LevelInfo.LoadLevel(levelID, timeTraveler);
  }
  
  public int levelID = 0;
  public bool timeTraveler = false;
  public GameObject selectorGameObject;
  public GameObject timeTravelerInstance;

  private Button button;
  private Image image;
  private Sprite defaultSprite;
  private Color defaultColor;

  private GameObject spawnedTimeTraveler;

  private bool validLevel;
  private bool unlocked;

  private void Start() {
    if (!timeTraveler) {
      button = GetComponent<Button>();
      if (levelID > 0) {
        image = GetComponent<Image>();
        defaultSprite = image.sprite;
        defaultColor = image.color;
      }
      Refresh();
    }
  }
  
  public void Refresh() {
    // IDs start at 0, so any ID at or above the count has no level; with 10 levels, ID 10 is
    // invalid.
    validLevel = levelID < LevelInfo.GetLevelCount();
    unlocked = ProgressMeownager.GetUnlocked(levelID);

    // Button enablement
    button.onClick.RemoveAllListeners();
    // Listeners were cleared just above, so repeated Refresh calls don't stack handlers; a locked
    // or invalid level gets no handler and no hover cursor.
    ButtonHoverScript hoverScript = GetComponent<ButtonHoverScript>();
    if (unlocked && validLevel) {
      button.onClick.AddListener(() => { LoadLevel(levelID, timeTraveler); });
      if (hoverScript != null) {
        hoverScript.enabled = true;
      }
    }
    else {
      if (hoverScript != null) {
        hoverScript.enabled = false;
      }
    }
    
    // Time Traveler spawn
    if (spawnedTimeTraveler != null) {
      // Removing the previous hourglass keeps repeated Refresh calls from leaving duplicates.
      Destroy(spawnedTimeTraveler);
      spawnedTimeTraveler = null;
    }

    // Level 0 never cached an image in Start, so it stops before the tint step.
    if (levelID <= 0) {
      return;
    }

    // Image tint
    image.sprite = defaultSprite;
    // Restoring the cached defaults first stops a tint from an earlier Refresh from persisting.
    image.color = defaultColor;
    if (!validLevel) {
      image.sprite = Resources.Load<Sprite>("UI/LevelSelect/locked");
      image.color = new Color(1, 0, 0, 0.2f);
    }
    else {
      // A level done in either normal or time-traveler mode shows plain white, and its lock check
      // is skipped.
      if (ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.NormalDone) || ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.TimeTravelerDone)) {
        image.color = Color.white;
      } else if (!unlocked) {
        image.sprite = Resources.Load<Sprite>("UI/LevelSelect/locked");
        image.color = new Color(0, 0, 0, 0.2f);
      }
      
      // With all levels unlocked, the hourglass shows wherever the blueprint allows a time
      // traveler. Otherwise it shows only once that state has been recorded. Either way, only
      // when a prefab is assigned.
      if (((ProgressMeownager.GetAllLevelsUnlocked() && LevelInfo.LevelBlueprint.UnserializeLevel(levelID)?.GetTimeTravelerCouldBeInLevel() == true) || 
          (ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.TimeTravelerNeeded) || ProgressMeownager.GetLevelCompleted(levelID, ProgressMeownager.CompletedState.TimeTravelerDone))) 
            && timeTravelerInstance != null)
      {
        // The hourglass is parented without keeping its world position, so the prefab's local
        // layout sits on this button.
        spawnedTimeTraveler = Instantiate(timeTravelerInstance, transform, false);
        // Finds the child named HourGlassButton and hands it this level ID; its click then loads
        // the level using that child's own timeTraveler flag.
        spawnedTimeTraveler.transform.Find("HourGlassButton").GetComponent<LevelSelect>().InitTimeTraveler(levelID);
      }
    }
  }

  private void InitTimeTraveler(int levelID) {
    this.levelID = levelID;
    button = GetComponent<Button>();
    button.onClick.RemoveAllListeners();
    button.onClick.AddListener(() => { LoadLevel(levelID, timeTraveler); });
  }

  public void OnPointerEnter(PointerEventData eventData) {
    // Only valid, unlocked, nonzero levels whose object name starts with "B (" move the selector;
    // it copies their position and rotation, with the scale enlarged 1.6 times.
    if (!unlocked || !validLevel) { return; }
    if (levelID != 0 && this.gameObject.name.StartsWith("B (") && selectorGameObject != null) {
      selectorGameObject.transform.position = this.transform.position;
      selectorGameObject.transform.rotation = this.transform.rotation;
      selectorGameObject.transform.localScale = this.transform.localScale * 1.6f;
      selectorGameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Exit hides the selector whatever the lock state, so any highlight is cleared.
  /// </summary>
  public void OnPointerExit(PointerEventData eventData) {
    if (selectorGameObject != null) {
      selectorGameObject.SetActive(false);
    }
  }

  public void GotoInfoScreen() {
    SceneManager.LoadScene("InfoScene");
  }

  public void GotoSettingsScreen() {
    SceneManager.LoadScene("SettingsScene");
  }
  
  public void QuitGame() {
    Application.Quit();
  }
}
