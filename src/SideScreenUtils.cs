using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// With ESCToQuit set, the quit input returns to the level select scene instead of closing the
/// application.
/// </summary>
public class SideScreenUtils : MonoBehaviour {
  [SerializeField] private bool ESCToQuit;
  
  // Currently this is just used for the debug button/console on the settings screen but should
  //  be implemented as legacy behaviour here since this behaviour exists in main.
  private void Update() {
    if (ESCToQuit && InputInfo.QuitButtonClick()) {
      QuitAction();
    }
  } 
  

  public void QuitAction() {
    SceneManager.LoadScene("LevelSelect");
  }
  
  public void UnlockAllLevelsAction() {
    ProgressMeownager.UnlockAllLevels();
  }
  
  public void DeleteAllProgressDataAction() {
    ProgressMeownager.DeleteAllData();
  }
}
