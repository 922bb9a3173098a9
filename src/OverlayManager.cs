/*
 * Manages the in-level overlay menus. Start registers the instance, subscribes OnWin to main's win
 * event, hands the win, pause and settings menus to the static UIStateMachine and hides them all.
 * Button handlers then either show exactly one overlay or close all of them, and the level
 * handlers reload a level through LevelInfo. UIStateMachine must be configured before OpenOverlay
 * or CloseAllOverlays runs, because both iterate its array.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class OverlayManager : MonoBehaviour {
  public static OverlayManager Instance;
  
  public static class UIStateMachine {
    private static GameObject[] Overlays;
    
    private static GameObject CurrentOverlay;

    public static void Configure(GameObject[] overlays) {
      Overlays = overlays;
    }

    public static GameObject GetCurrentOverlay() {
      return CurrentOverlay;
    }
    
    /// <summary>
    /// Activates only the target and deactivates the rest; a target not in the array leaves every
    /// overlay hidden but is still recorded as current.
    /// </summary>
    public static void OpenOverlay(GameObject targetOverlay) {
      CurrentOverlay = targetOverlay;
      
      foreach (GameObject overlay in Overlays) {
        if (overlay != targetOverlay) {
          overlay.SetActive(false);
        } else {
          overlay.SetActive(true);
        }
      }
    }

    public static void CloseAllOverlays() {
      CurrentOverlay = null;
      foreach(GameObject overlay in Overlays) {
        overlay.SetActive(false);
      }
    }
  }
  
  [SerializeField] public Main main;
  [SerializeField] public GameObject WinMenu;
  [SerializeField] public GameObject PauseMenu;
  [SerializeField] public GameObject SettingsMenu;
    
  public void Start() {
    Instance = this;
    
    main.OnWinStateAchieved += OnWin;
    
    UIStateMachine.Configure(new []{WinMenu, PauseMenu, SettingsMenu});
    UIStateMachine.CloseAllOverlays();

  }

  public void OnWin() {
    UIStateMachine.OpenOverlay(WinMenu);
  }
  
  public void OnPause() {
    UIStateMachine.OpenOverlay(PauseMenu);
  }
  
  public void OnNextLevelPressed() {
    UIStateMachine.CloseAllOverlays();

    main.OnEnterNewLevel();
    // Advances one ID past the last loaded level, in normal mode, after main has been told a new
    // level is starting.
    LevelInfo.LoadLevel(Main.lastLoadedLevel + 1, false);
    EventStack.ResetStack();
  }

  public void OnReplayLevelPressed() {
    LevelInfo.LoadLevel(Main.lastLoadedLevel, false);
    main.OnEnterNewLevel();
    UIStateMachine.CloseAllOverlays();
  }

  public void OnReturnToMenuPressed() {
    LevelInfo.editorLevelLoad = false;
    SceneManager.LoadScene("LevelSelect");
  }

  public void OnSettingsPressed() {
    UIStateMachine.OpenOverlay(SettingsMenu);
  }
  
  public void OnBackFromSettingsPressed() {
    UIStateMachine.CloseAllOverlays();
  }

  public void OnReturnToGamePressed() {
    UIStateMachine.CloseAllOverlays();
  }
  
  public void OnAPause(bool pause) {
    UIStateMachine.OpenOverlay(PauseMenu);
  }
}
