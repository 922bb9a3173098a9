using UnityEngine;
using Steamworks;

/// <summary>
/// Starts the platform API and keeps it running across scenes.
/// </summary>
public class SteamManager : MonoBehaviour {
  /// <summary>
  /// What SteamAPI.Init() answered; false until the manager wakes.
  /// </summary>
  public static bool Initialized { get; private set; }

  private void Awake() {
    DontDestroyOnLoad(gameObject);
    Initialized = SteamAPI.Init();
  }

  private void Update() {
    if (Initialized) {
      SteamAPI.RunCallbacks();
    }
  }
}
