/*
 * Opens the inspector-assigned url through Application.OpenURL when Open is called.
 */
using UnityEngine;

public class OpenSocialLink : MonoBehaviour {

  public string url;
  public void Open() {
    Application.OpenURL(url);
  }
}
