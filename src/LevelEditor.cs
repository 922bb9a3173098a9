using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Machine = MachineManager.Machine;
using MachineType = MachineManager.MachineType;

/// <summary>
/// The "LevelEditor" scene. With no level open it shows the custom level menu; with one open it
/// shows the editing panel and the level, where a left click places a machine of the chosen type
/// on an empty tile and a right click removes the machine under the pointer. The panel's buttons
/// call the public handlers below.
/// </summary>
public class LevelEditor : MonoBehaviour {
  /// <summary>
  /// The level being edited. It is static so it outlives scene loads: the menu sets it before
  /// loading this scene, and it is still set when Gameplay's quit comes back here after Play.
  /// </summary>
  public static class LevelEditorInfo {
    public static LevelInfo.LevelBlueprint currentLevelBlueprint;
    public static string currentName;
    /// <summary>
    /// The level.json the level is saved to.
    /// </summary>
    public static string currentPath;
    public static bool justCreated;
  }

  /// <summary>
  /// A new level: the blueprint in Resources "Levels/Editor".
  /// </summary>
  public static LevelInfo.LevelBlueprint GenerateEmptyLevelBlueprint() {
    return LevelInfo.LevelBlueprint.UnserializeLevel("Editor");
  }

  public GameObject customLevelMenu;
  public GameObject editorPanel;

  private int machineTypeIndex = 0;
  /// <summary>
  /// The last grid tile the pointer was over outside the UI: the one the buttons act on.
  /// </summary>
  private Vector3Int hoveredTile;

  private static bool Editing => LevelEditorInfo.currentLevelBlueprint != null;

  // The menu is shown or hidden in Awake, before any Start: a hidden menu never starts, so it
  // does not begin capturing thumbnails over the level being edited.
  private void Awake() {
    customLevelMenu.SetActive(!Editing);
    editorPanel.SetActive(Editing);
  }

  private void Start() {
    if (Editing) {
      LevelInfo.LoadLevel(-1);
    }
  }

  private void Update() {
    if (!Editing) {
      return;
    }

    InputInfo.Update();
    if (InputInfo.MouseOverUI()) {
      return;
    }
    hoveredTile = InputInfo.GetHoveredTile();

    if (InputInfo.MouseLeftClick()) {
      PlaceMachine(GetChosenMachineType(), hoveredTile);
    }
    else if (InputInfo.MouseRightClick()) {
      LevelInfo.RemoveMachine(hoveredTile);
    }
  }

  private static void PlaceMachine(MachineType machineType, Vector3Int tile) {
    if (!LevelInfo.CanPlace(machineType, tile.x, tile.y)) {
      return;
    }
    Dictionary<string, object> blueprint = LevelInfo.LevelBlueprint.CloneMachineBlueprint(machineType.GetDefaultParameters());
    blueprint["x"] = tile.x;
    blueprint["y"] = tile.y;
    Machine machine = LevelInfo.LevelBlueprint.CreateMachineBlueprint(blueprint);
    machine.UpdateSurroundings();
    machine.UpdateNeighborsSurroundings();
  }

  private MachineType GetChosenMachineType() {
    return MachineType.MachineTypes.Values.ElementAt(machineTypeIndex);
  }

  private Machine GetHoveredMachine() {
    return LevelInfo.GetMachineAt(hoveredTile);
  }

  public void NextMachineType() {
    machineTypeIndex = (machineTypeIndex + 1) % MachineType.MachineTypes.Count;
    Debug.Log("Level editor: placing " + GetChosenMachineType().GetName());
  }

  /// <summary>
  /// Turns the hovered machine a quarter turn anticlockwise.
  /// </summary>
  public void Rotate() {
    Machine machine = GetHoveredMachine();
    if (machine == null) {
      return;
    }
    // UP is a quarter turn from RIGHT; turned to the machine's facing, it is the next facing.
    machine.SetDirection(Utility.Direction.UP.Rotate(machine.GetDirection()));
  }

  public void ToggleDraggable() {
    Machine machine = GetHoveredMachine();
    if (machine == null) {
      return;
    }
    machine.SetDraggable(!machine.GetDraggable());
    Debug.Log("Level editor: " + machine.GetName() + " draggable: " + machine.GetDraggable());
  }

  /// <summary>
  /// Gives the hovered dispenser or customer the next item.
  /// </summary>
  public void NextItem() {
    Machine machine = GetHoveredMachine();
    if (!(machine is MachineManager.Dispenser) && !(machine is MachineManager.Customer)) {
      return;
    }
    ItemManager.ItemType[] items = ItemManager.ItemType.GetAll();
    ItemManager.ItemType current = ItemManager.ItemType.FromString((string)machine.GenerateBlueprint()["itemType"]);
    ItemManager.ItemType next = items[(System.Array.IndexOf(items, current) + 1) % items.Length];

    if (machine is MachineManager.Dispenser dispenser) {
      dispenser.SetItem(next);
    }
    else if (machine is MachineManager.Customer customer) {
      customer.SetItem(next);
    }
    Debug.Log("Level editor: " + machine.GetName() + " item: " + next.GetName());
  }

  /// <summary>
  /// Writes the level as placed to LevelEditorInfo.currentPath.
  /// </summary>
  public void Save() {
    LevelInfo.LevelBlueprint blueprint = BuildBlueprint();
    File.WriteAllText(LevelEditorInfo.currentPath, blueprint.Serialize());
    Debug.Log("Level editor: saved \"" + blueprint.name + "\" to " + LevelEditorInfo.currentPath);
  }

  /// <summary>
  /// Plays the level as placed, without writing it. Quitting the level comes back here.
  /// </summary>
  public void Play() {
    LevelInfo.LoadLevelBeingEdited(BuildBlueprint());
  }

  /// <summary>
  /// Closes the level and goes back to the menu.
  /// </summary>
  public void Back() {
    LevelInfo.ClearMap();
    LevelEditorInfo.currentLevelBlueprint = null;
    SceneManager.LoadScene("LevelEditor");
  }

  /// <summary>
  /// A blueprint of the placed machines, with the current level's bounding boxes and name. It
  /// becomes the current blueprint.
  /// </summary>
  private static LevelInfo.LevelBlueprint BuildBlueprint() {
    LevelInfo.LevelBlueprint blueprint = new LevelInfo.LevelBlueprint(LevelInfo.GetBoundingBoxes().ToArray());
    blueprint.name = LevelEditorInfo.currentLevelBlueprint.name;
    foreach (Machine machine in LevelInfo.GetPlacedMachines()) {
      blueprint.AddMachine(machine.GenerateBlueprint());
    }
    LevelEditorInfo.currentLevelBlueprint = blueprint;
    return blueprint;
  }
}
