/*
 * Declares a MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour {
  void Start() {
  
  }

  void Update() {
  
  }
}
