using UnityEngine;
using Steamworks;

/// <summary>
/// Starts the platform API once and keeps it running across scenes. Only the first instance lives;
/// a copy that comes with a later scene removes itself.
/// </summary>
public class SteamManager : MonoBehaviour {
  private static SteamManager instance;

  /// <summary>What SteamAPI.Init() answered; false until the first instance wakes.</summary>
  public static bool Initialized { get; private set; }

  private void Awake() {
    if (instance != null) {
      Destroy(gameObject);
      return;
    }
    instance = this;
    DontDestroyOnLoad(gameObject);
    Initialized = SteamAPI.Init();
  }

  private void Update() {
    // A copy waiting for its destruction at the end of the frame must not run callbacks twice.
    if (instance != this || !Initialized) {
      return;
    }
    SteamAPI.RunCallbacks();
  }

  private void OnDestroy() {
    Shutdown();
  }

  private void Shutdown() {
    if (instance != this) {
      return;
    }
    instance = null;
    if (Initialized) {
      Initialized = false;
      SteamAPI.Shutdown();
    }
  }
}
