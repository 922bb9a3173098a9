using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using MachineType = MachineManager.MachineType;
using Machine = MachineManager.Machine;
using static LevelEditor;
using System.Linq;



/// <summary>
/// Holds <see cref="LevelInfo.LevelBlueprint">LevelInfo.LevelBlueprint</see> and map data.
/// It is used to create level-level functions, including adding new machines, destroying previous ones, and
/// rendering their sprites.
/// </summary>
public static class LevelInfo
{
    private static List<Machine> placedMachines;
    private static List<IndependentManager.Independent> independents;
    private static List<List<Machine>> map;
    private static int width;
    private static int height;
    private static List<Utility.Rectangle> boundingBoxes;
    private static List<GameObject> backgroundDecoration;

    private static ButtonSet buttonSet;

    private static bool timeTravelerCouldBeInLevel;

    public static LevelBlueprint editorLevelBlueprint = null;
    public static bool editorLevelLoad = false;

    /// <summary>
    /// Gets the width (x-axis) of the level, measured in tiles.
    /// </summary>
    /// <returns>The width of the level, in tiles.</returns>
    public static int GetWidth() { return width; }
    
    
    /// <summary>
    /// Gets the height (y-axis) of the level, measured in tiles.
    /// </summary>
    /// <returns>The height of the level, in tiles.</returns>
    public static int GetHeight() { return height; }

    /// <summary>
    /// Gets all the machines placed in the level.
    /// </summary>
    /// <returns>Gets all the machines placed in the level.</returns>
    public static List<Machine> GetPlacedMachines() { return placedMachines; }
    
    /// <summary>
    /// Gets the independent held by the level.
    /// </summary>
    /// <returns>Gets the independent held by the level.</returns>
    public static List<IndependentManager.Independent> GetIndependents() { return independents; }
    
    /// <summary>
    /// Gets all the bounding rectangles that are defined in the level.
    /// </summary>
    /// <returns>A list of bounding rectangles defined in the level.</returns>
    public static List<Utility.Rectangle> GetBoundingBoxes() { return boundingBoxes; }
    

    /// <summary>
    /// Gets the machine at the specified tile location.
    /// </summary>
    /// <param name="pos">The position of the tile.</param>
    /// <returns>The machine on that tile, or null if there is no machine at that tile.</returns>
    public static Machine GetMachineAt(Vector3Int pos){ return GetMachineAt(pos.x, pos.y);}
    

    /// <summary>
    /// Gets the machine at the specified tile location.
    /// </summary>
    /// <param name="x">The x-coordinate of the tile.</param>
    /// <param name="y">The y-coordinate of the tile.</param>
    /// <returns>The machine on that tile, or null if there is no machine at that tile.</returns>
    public static Machine GetMachineAt(int x, int y)
    {
        if(!IsInBounds(x, y))
        {
            return null;
        }
        return map[x][y];
    }
    
    
    /// <summary>
    /// Gets the machine type at the specified tile location.
    /// </summary>
    /// <param name="pos">The position of the tile.</param>
    /// <returns>
    /// The machine type of the machine on that tile, or null if there is no machine at that tile.
    /// </returns>
    public static MachineType GetMachineTypeAt(Vector3Int pos){ return GetMachineTypeAt(pos.x, pos.y);}


    /// <summary>
    /// Gets the machine type at the specified tile location.
    /// </summary>
    /// <param name="x">The x-coordinate of the tile.</param>
    /// <param name="y">The y-coordinate of the tile.</param>
    /// <returns>
    /// The machine type of the machine on that tile, or null if there is no machine at that tile.
    /// </returns>
    public static MachineType GetMachineTypeAt(int x, int y) 
    {
        return GetMachineAt(x, y)?.GetMachineType();
    }

    /// <summary>
    /// Gets the level's buttonSet, which is required to control the UI elements and associated functionalities.
    /// </summary>
    /// <returns>The buttonSet, which tracks the buttons in the UI.</returns>
    public static ButtonSet GetButtonSet() { return buttonSet; }
    
    /// <summary>
    /// Gets whether the level contains time traveler machines.
    /// </summary>
    /// <returns>Whether this level contains time traveler machines.</returns>
    public static bool GetTimeTravelerCouldBeInLevel() { return timeTravelerCouldBeInLevel; }

    /// <summary>
    /// Finds machines that are at tiles directly neighboring the given position. Machines on diagonal tiles are not
    /// returned.
    /// </summary>
    /// <param name="pos">The position to find the neighbors of.</param>
    /// <returns>The list of machines neighboring the given position.</returns>
    public static List<Machine> GetNeighbors(Vector3Int pos)
    {
        List<Machine> neighbors = new List<Machine>();
        
        foreach(Utility.Direction direction in Utility.Direction.CARDINAL)
        {
            Machine neighbor = GetMachineAt(pos + direction.GetVector());
            if(neighbor != null)
            {
                neighbors.Add(neighbor);
            }
        }

        return neighbors;
    }
    

    /// <summary>
    /// Updates the surroundings of all machines that are cardinal to the position. Machines on diagonal tiles are not
    /// updated.
    /// </summary>
    /// <param name="pos">The position to update the neighbors of.</param>
    public static void UpdateNeighborsSurroundings(Vector3Int pos)
    {
        foreach(Machine machine in GetNeighbors(pos))
        {
            machine.UpdateSurroundings();
        }
    }
    
    
    /// <summary>
    /// Places a machine on a special tile for conveyors using the two previous tiles. Using
    /// the given tile and <see cref="InputInfo.GetHoveredTileLastFrame"/>. If the given x and y
    /// do not match the <see cref="InputInfo.GetHoveredTile()">current hovered tile</see>, then this method calculates
    /// based off of the <c>InputInfo.GetHoveredTile()</c> of last frame (otherwise for first conveyors in level editors
    /// and town maps, the direction calculated would be to the direction arrows themselves).
    /// </summary>
    /// <param name="x">The x of the machine being placed.</param>
    /// <param name="y">The y of the machine being placed.</param>
    public static void PlaceConveyor(int x, int y)
    {
        // Creates a blueprint for a conveyor belt and puts it in the level.
        Utility.Direction direction = Utility.Direction.GetDirectionTo(InputInfo.GetHoveredTileLastFrame(), new Vector3(x, y, 0));
        
        Dictionary<string, object> blueprint = new Dictionary<string, object>
        {
            { "type", MachineManager.MachineType.CONVEYOR.GetName() },
            { "x", x },
            { "y", y },
            { "direction", direction.GetName() }
        };

        // CreateMachineBlueprint puts the conveyor on the map at x and y with no CanPlace check,
        // so the caller must make sure the tile is free and in bounds.
        MachineManager.Conveyor conveyor = (MachineManager.Conveyor) LevelInfo.LevelBlueprint.CreateMachineBlueprint(blueprint);

        // The conveyor's own surroundings are updated first, then its neighbors', so neighbors
        // read the conveyor after its shape has been set.
        conveyor.UpdateSurroundings();
        conveyor.UpdateNeighborsSurroundings();
    }


    /// <summary>
    /// Removes a machine from the list and damages neighbors.
    /// </summary>
    /// <param name="machine">The machine to remove and damage neighbors for.</param>
    public static void RemoveMachine(Machine machine)
    {
        RemoveMachine(machine.GetX(), machine.GetY());
    }


    /// <summary>
    /// Removes a machine from the list and damages neighbors.
    /// </summary>
    /// <param name="pos">The position to remove a machine from and damage neighbors for.</param>
    public static void RemoveMachine(Vector3Int pos)
    {
        RemoveMachine(pos.x, pos.y);
    }


    /// <summary>
    /// Removes a machine from the list and damages neighbors.
    /// </summary>
    /// <param name="x">The x coordinate of the tile to remove a machine from and damage neighbors for.</param>
    /// <param name="y">The y coordinate of the tile to remove a machine from and damage neighbors for.</param>
    public static void RemoveMachine(int x, int y)
    {
        Machine machine = GetMachineAt(x,y);
        
        if (machine == null)
        {
            return;
        }
        
        // The map tiles are cleared before neighbors are updated, so the neighbors see an empty
        // tile in place of the machine being removed.
        RemoveMachineUnsafe(machine);
        
        placedMachines.Remove(machine);

        // Destroy runs last because the neighbor update above still reads the machine's position.
        machine.UpdateNeighborsSurroundings();

        machine.Destroy();
    }
    
    
    /// <summary>
    /// Removes the machine from the map, while leaving it on the placedMachines list. This will make the appropriate
    /// changes to the tiles the machine was on. This does not: update the surroundings, update the neighbors or
    /// destroy the machine.
    /// </summary>
    /// <param name="machine">The machine to remove from the map.</param>
    public static void RemoveMachineUnsafe(Machine machine)
    {
        // No bounds check is made here; every tile the machine covers must be inside the map
        // lists, or the indexing throws.
        for (int i = 0; i < machine.GetWidth(); i++)
        {
            for (int j = 0; j < machine.GetHeight(); j++)
            {
                map[machine.GetX() + i][machine.GetY() + j] = null;
            }
        }
    }
    
    
    /// <summary>
    /// Places the machine on the map. This assumes that the position for the machine is valid and that you have the
    /// right to overwrite the machine already in that position (i.e. it's null). It also adds it to the placedMachines
    /// list.
    /// </summary>
    /// <param name="machine">The machine to place on the map.</param>
    /// <param name="pos">The position to place the machine at in tiles.</param>
    public static void PutMachineUnsafe(Machine machine, Vector3Int pos)
    {
        PutMachineUnsafe(machine, pos.x, pos.y);
    }
    
    
    /// <summary>
    /// Places the machine on the map. This assumes that the position for the machine is valid and that you have the
    /// right to overwrite the machine already in that position (i.e. it's null). It also adds it to the placedMachines
    /// list.
    /// </summary>
    /// <param name="machine">The machine to place on the map.</param>
    /// <param name="x">The x coordinate to place the machine at in tiles.</param>
    /// <param name="y">The y coordinate to place the machine at in tiles.</param>
    public static void PutMachineUnsafe(Machine machine, int x, int y)
    {
        // Every covered tile is overwritten without a check, so CanPlace or an equal test must
        // pass first, or another machine's tiles are overwritten and it stays in placedMachines.
        for (int i = 0; i < machine.GetWidth(); i++)
        {
            for (int j = 0; j < machine.GetHeight(); j++)
            {
                map[x + i][y + j] = machine;
            }
        }
        
        // The Contains check lets a machine taken off with RemoveMachineUnsafe be put back at a
        // new spot without being listed twice.
        if (!placedMachines.Contains(machine))
        {
            placedMachines.Add(machine);
        }
    }


    /// <summary>
    /// Checks if a machine type can be placed at the given x and y coordinates.
    /// </summary>
    /// <param name="machineType">The type of machine being placed.</param>
    /// <param name="x">The x coordinate of where to place the machine.</param>
    /// <param name="y">The y coordinate of where to place the machine.</param>
    /// <returns>whether a machine of the given type can exist at the position.</returns>
    public static bool CanPlace(MachineType machineType, int x, int y)
    {
        // The whole footprint is checked from (x, y) as the bottom-left corner, using the type's
        // width and height; one out-of-bounds or occupied tile rejects the placement.
        for (int i = 0; i < machineType.GetWidth(); i++)
        {
            for (int j = 0; j < machineType.GetHeight(); j++)
            {
                if (!IsInBounds(x + i, y + j))
                {
                    return false;
                }

                if (GetMachineAt(x + i, y + j) != null)
                {
                    return false;
                }
            }
        }
        return true;
    }


    /// <summary>
    /// Checks whether the position is inside the bounding boxes.
    /// </summary>
    /// <param name="x">The x coordinate in tiles.</param>
    /// <param name="y">The y coordinate in tiles.</param>
    /// <returns>Whether the position is inside the bounding boxes.</returns>
    public static bool IsInBounds(int x, int y)
    {
        // The grid edges are checked first, so the bounding boxes only need to cover playable
        // tiles, and GetMachineAt never indexes past the map lists.
        if(x < 0 || y < 0 || x >= width || y >= height)
        {
            return false;
        }
        
        // A tile inside the grid is playable only if at least one bounding box holds it; with an
        // empty box list, no tile is in bounds.
        foreach(var boundingBox in boundingBoxes)
        {
            if(boundingBox.Contains(x,y))
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Checks whether the position is inside the bounding boxes.
    /// </summary>
    /// <param name="pos">The position in tiles.</param>
    /// <returns>Whether the position is inside the bounding boxes.</returns>
    public static bool IsInBounds(Vector3Int pos)
    {
        return IsInBounds(pos.x, pos.y);
    }


    /// <summary>
    /// Builds a text description of the map's height, width, and contents.
    /// </summary>
    public static void PrintMap()
    {
        string result = "Width: " + GetWidth() + " Height: " + GetHeight();
        
        for(int i = 0; i < GetWidth(); i++)
        {
            result += "\n";
            for(int j = 0; j < GetHeight(); j++)
            {
                if(j != 0){ result += ", "; }
                // The text is built but never printed or returned.
                result += map[i][j];
            }
        }
    }


    /// <summary>
    /// Calls GameUpdateStart() on all machines in this level.
    /// </summary>
    public static void GameUpdateStart()
    {
        foreach(var independent in independents)
        {
            independent.GameUpdateStart();
        }
        
        // Machines are visited column by column in map order, so a machine wider or taller than
        // one tile is visited once per tile it covers.
        for(int i = 0; i < GetWidth(); i++)
        {
            for(int j = 0; j < GetHeight(); j++)
            {
                Machine machine = GetMachineAt(i, j);
                if(machine != null)
                {
                    machine.GameUpdateStart();
                }
            }
        }
    }


    /// <summary>
    /// Calls GameUpdatePass() on all machines in this level.
    /// </summary>
    public static void GameUpdatePass()
    {
        int count = 0;
        // The pass repeats until no machine reports a change, so changes can spread across the
        // grid within one tick. The cap of 10000 rounds stops a setup whose machines keep
        // reporting changes from hanging the game.
        while(count < 10000)
        {
            bool output = false;
            foreach (var independent in independents)
            {
                independent.GameUpdatePass();
            }

            for(int i = 0; i < GetWidth(); i++)
            {
                for(int j = 0; j < GetHeight(); j++)
                {
                    Machine machine = GetMachineAt(i, j);
                    if(machine != null)
                    {
                        output |= machine.GameUpdatePass();
                    }
                }
            }

            count++;
            if(!output)
            {
                break;
            }
        }
        // count only reaches 10000 when the cap ends the loop, or when the last allowed round also
        // settles, so this log can appear once for a loop that did finish.
        if(count == 10000)
        {
            Debug.Log("Safety was triggered in GameUpdatePass() loop!");
        }
    }


    /// <summary>
    /// Calls GameUpdateTick() on all machines in this level.
    /// </summary>
    public static void GameUpdateTick()
    {
        foreach(var independent in independents)
        {
            independent.GameUpdateTick();
        }
                
        // The pools are emptied before the loop refills them, so each tick renders only the
        // matrices generated during that tick.
        ConveyorScaleRenderer.Clear();
        
        for(int i = 0; i < GetWidth(); i++)
        {
            for (int j = 0; j < GetHeight(); j++)
            {
                Machine machine = GetMachineAt(i, j);
                if(machine != null)
                {
                    machine.GameUpdateTick();
                    
                    // Each tile's scale matrices go into the pool chosen by x + y, so tiles on the
                    // same diagonal share a pool. For example, tiles (2, 3) and (4, 1) both use
                    // pool 5.
                    machine.GenerateConveyorScaleMatrices(ConveyorScaleRenderer.GetPool(i + j), false);
                }
            }
        }

        // The machine being dragged is off the map, so the grid loop above never reaches it; its
        // matrices are added here, keyed by its own x + y, with true in place of false.
        if (GameplayStateMachine.IsInState<DraggingMachineState>())
        {
            Machine machine = ((DraggingMachineState)GameplayStateMachine.GetState<DraggingMachineState>()).GetMachineBeingDragged();
            if (machine != null)
            {
                machine.GenerateConveyorScaleMatrices(ConveyorScaleRenderer.GetPool(machine.GetX() + machine.GetY()), true);
            }
        }

        ConveyorScaleRenderer.Render();
    }


    /// <summary>
    /// Gets whether all machines are satisfied.
    /// </summary>
    /// <returns>Whether all machines are satisfied.</returns>
    public static bool GetSatisfied()
    {
        foreach(Machine machine in GetPlacedMachines())
        {
            if(!machine.GetSatisfied())
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Calls Reset() on all machines in this level.
    /// </summary>
    public static void ResetMap()
    {
        foreach (var independent in independents)
        {
            independent.Reset();
        }
        
        for (int i = 0; i < GetWidth(); i++)
        {
            for (int j = 0; j < GetHeight(); j++)
            {
                Machine machine = GetMachineAt(i, j);
                if (machine != null)
                {
                    machine.Reset();
                }
            }
        }
    }


    /// <summary>
    /// Clean up method. Calls <see cref="Machine.Destroy()"/> on all machines in this level.
    /// </summary>
    public static void ClearMap()
    {
        for(int i = 0; i < GetWidth(); i++)
        {
            for(int j = 0; j < GetHeight(); j++)
            {
                Machine machine = GetMachineAt(i, j);
                if(machine != null)
                {
                    machine.Destroy();
                }
            }
        }

        if(backgroundDecoration != null)
        {
            foreach(GameObject obj in backgroundDecoration)
            {
                Object.Destroy(obj);
            }
        }
    }

    private static List<string> levelNames = new List<string>
    {
        "Editor",
        "GettingStarted",
        "Merging",
        "BackWay",
        "MergingAndOutTheFront",
        "IntroToHeat",
        "FromTheBack",
        "IntroToSorting",
        "Sorter",
        "ForcedMerger",
        "ForLoop",
        "JumpJump",
        "CornerCheese",
        "UseItTwice",
        "CrossOver",
        "Hallway",
        "TripleJumper",
        "DoubleCross",
        "BurgerFlipper",
        "DoubleCross2",
        "CrossingObnoxiously",
        "TripleCross",
        "DoubleUseCooker",
        "3HalfBits",
        "Claude-10",
        "Merger",
        "RaceCar",
        "Merger2",
        "Merger3",
        "IntroToIce",
        "IcyL",
        "IceCheckers",
        "IceCheckersCramped",
        "SlipperyMess",
        "QuadrupleJumper",
        "Inject",
        "MegaJump",
        "Skinny"
    };


    /// <summary>
    /// Gets the name of a level given an id, which is the index given to levels for "loading" or other functionalities.
    /// <para>
    /// As the level will be in Resources/Levels/[levelName].json, levelName will equal whatever would be returned from
    /// this method.
    /// </para>
    /// </summary>
    /// <param name="levelID">The level id to get the name of.</param>
    /// <returns>The name of the level, which is the json file name without the .json identifier.</returns>
    /// <exception cref="IndexOutOfRangeException">
    /// Thrown if the level id is not within the list of level names (the constant, not the actual list of levels
    /// available to the player).
    /// </exception>
    public static string GetLevelName(int levelID)
    {
        // -1 is the editor level kept outside the list; index 0 is also "Editor", so both IDs name
        // it.
        if (levelID == -1)
            return "Editor";
        
        if (levelID < 0 || levelID >= levelNames.Count) { throw new IndexOutOfRangeException($"LevelID {levelID} is out of range."); }
        return levelNames[levelID];
    }

    public static bool IsLevel(string levelName)
    {
        // "Editor" is in levelNames but is not counted as a playable level.
        if (levelName == "Editor") return false;
        
        return levelNames.Contains(levelName);
    }

    public static int GetLevelCount()
    {
        return levelNames.Count;
    }

    /// <summary>
    /// Index 0 ("Editor") is skipped, so the returned list holds only playable levels, one shorter
    /// than GetLevelCount, and entry k of it is level ID k + 1.
    /// </summary>
    public static List<string> GetLevelNames()
    {
        List<string> levelNamesCopy = new List<string>();
        for (int i = 1; i < levelNames.Count; i++)
        {
            levelNamesCopy.Add(levelNames[i]);
        }
        
        return levelNamesCopy;
    }
    
    
    /// <summary>
    /// Loads a level.
    /// This sets lastLoadedLevel in Main to levelID, sets lastLoadedLevelTimeTraveler in Main to timeTraveler, clears
    /// the map and loads a specific scene only if the current scene is not the correct scene (e.g. not "Gameplay" or
    /// "LevelEditor").
    /// </summary>
    /// <param name="levelID">The id of the level to load, this is the index of the GetLevelName() method in this script.</param>
    /// <param name="timeTraveler">Whether to load the level with the time traveler machines included.</param>
    public static void LoadLevel(int levelID, bool timeTraveler = false)
    {
        // An ID past the list leaves the stored level and time traveler flag as they were.
        if (levelID >= levelNames.Count) { return; }
        Main.lastLoadedLevel = levelID;
        Main.lastLoadedLevelTimeTraveler = timeTraveler;
        
        // ID -1 loads the blueprint open in the editor straight away, with no scene change, and
        // throws if none is open.
        if (levelID == -1)
        {
            LevelBlueprint levelBlueprint = LevelEditorInfo.currentLevelBlueprint;

            if (levelBlueprint == null)
            {
                throw new Exception("No level is currently being edited.");
            }
            
            levelBlueprint.Load();
            return;
        }
        
        // IDs past the list are ignored without an error, unlike GetLevelName, which throws for
        // them.
        if (levelID < 0 || levelID >= levelNames.Count) { return; }
        
        
        string levelName = GetLevelName(levelID);
        TextAsset json = Resources.Load<TextAsset>("Levels/" + levelName);


        if (json == null)
        {
            throw new FileNotFoundException($"Level \'{levelName}.json\' does not exist in ./Resources/Levels.");
        }
        
        // The JSON is parsed and checked before any scene change, so a missing or broken file
        // throws while the current scene is still active.
        LevelBlueprint levelBlueprintFromJson = JsonConvert.DeserializeObject<LevelBlueprint>(json.text);

        if (levelBlueprintFromJson == null)
        {
            throw new FormatException($"Level \'./Resources/Levels/{levelName}.json\' is not formatted correctly.");
        }
        
        // ID 0 opens in the level editor scene; every other ID opens in Gameplay.
        string sceneName = levelID == 0 ? "LevelEditor" : "Gameplay";

        // When the scene has to change, the parsed blueprint is dropped and nothing is loaded
        // here; only lastLoadedLevel and lastLoadedLevelTimeTraveler, set above, carry the request
        // into the new scene.
        if (SceneManager.GetActiveScene().name != sceneName)
        {
            SceneManager.LoadScene(sceneName);
            return;
        }
        levelBlueprintFromJson.Load();
    }
    
    
    /// <summary>
    /// Loads a level from the level editor.
    /// This exists such that a level being edited has a path to the <see cref="LevelInfo.LevelBlueprint"/>, and such
    /// that the "Load Level" button can leave the level editor but load the level correctly, ending up on the correct
    /// scene and level.
    /// </summary>
    /// <param name="levelBlueprint">The level blueprint to load.</param>
    public static void LoadLevelBeingEdited(LevelInfo.LevelBlueprint levelBlueprint)
    {
        string sceneName = "Gameplay";

        // Loading a scene drops the current one, so the blueprint is kept in editorLevelBlueprint
        // and editorLevelLoad is set for the Gameplay scene to pick up.
        if (SceneManager.GetActiveScene().name != sceneName)
        {
            editorLevelBlueprint = levelBlueprint;
            editorLevelLoad = true;
            SceneManager.LoadScene(sceneName);
            return;
        }

        levelBlueprint.Load();
    }

    [Serializable]
    public class LevelBlueprint
    {
        [JsonProperty] public string name = "";
        [JsonProperty] private int width;
        [JsonProperty] private int height;
        [JsonProperty] private List<Utility.Rectangle> boundingBoxes;
        /// <summary>
        /// Each entry needs a "type" key, which MachineType.FromString reads; the other keys depend
        /// on that type.
        /// </summary>
        [JsonProperty] private List<Dictionary<string, object>> machineBlueprints;
        [JsonProperty] private List<Dictionary<string, object>> decorationBlueprints;
        
        
        /// <summary>
        /// The grid size comes from the largest box corners: boxes ending at x2 = 4 and y2 = 6 give
        /// width 5 and height 7. Tiles outside every box still get map slots but stay out of
        /// bounds.
        /// </summary>
        public LevelBlueprint(params Utility.Rectangle[] boundingBoxes)
        {
            machineBlueprints = new List<Dictionary<string, object>>();
            // ToList copies the array, so later changes to the caller's array do not reach this
            // blueprint.
            this.boundingBoxes = boundingBoxes.ToList();

            width = 0;
            height = 0;

            foreach(Utility.Rectangle rectangle in boundingBoxes)
            {
                
                if (rectangle.x2 >= width)
                {
                    width = rectangle.x2 + 1;
                }
                
                if (rectangle.y2 >= height)
                {
                    height = rectangle.y2 + 1;
                }
            }
        }


        /// <summary>
        /// Serializes this level blueprint into JSON to be saved on the file system.
        /// This only considers Newtonsoft JsonProperty attributes when finding what gets deserialized.
        /// </summary>
        /// <returns>A JSON representation of this level.</returns>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
        
        
        /// <summary>
        /// Creates a level blueprint from JSON in the format described in
        /// <see cref="Serialize"/>.
        /// </summary>
        /// <param name="jsonContent">The json-formatted text to create the level blueprint from.</param>
        /// <returns>
        /// A level blueprint created from deserializing the JSON. Note that it will not have everything stored
        /// in the blueprint, as in some functions are missing from the saving and loading process.
        /// </returns>
        public static LevelBlueprint UnserializeLevelJson(string jsonContent)
        {
            return JsonConvert.DeserializeObject<LevelBlueprint>(jsonContent);
        }
        

        /// <summary>
        /// Deserializes a level at the given ID.
        /// </summary>
        /// <param name="levelID">The level id of the level to convert from JSON to a level blueprint.</param>
        /// <returns>The level blueprint for the level of the ID.</returns>
        public static LevelBlueprint UnserializeLevel(int levelID)
        {
            return UnserializeLevel(GetLevelName(levelID));
        }
        
        
        /// <summary>
        /// Deserializes a level with the given file name.
        /// </summary>
        /// <param name="filename">The name of the level to deserialize.</param>
        /// <returns>The level blueprint for the level of the name.</returns>
        public static LevelBlueprint UnserializeLevel(string filename)
        {
            // Find the JSON in the Resources folder.
            TextAsset textAsset = Resources.Load<TextAsset>("Levels/" + filename);
            
            if (textAsset == null)
            {
                Debug.LogError("Level '" + filename + "' not found!");
                return null;
            }
            
            return UnserializeLevelJson(textAsset.text);
        }

        /// <summary>
        /// Clones a given machine blueprint and returns the clone.
        /// </summary>
        /// <param name="machineBlueprint">The machine blueprint to clone.</param>
        /// <returns>A clone of the input machine blueprint.</returns>
        public static Dictionary<string, object> CloneMachineBlueprint(Dictionary<string, object> machineBlueprint)
        {
            if (machineBlueprint == null)
            {
                return null;
            }

            // The copy is shallow: the values are shared, so a value that is an object can still
            // be changed through the original.
            Dictionary<string, object> clone = new Dictionary<string, object>();

            foreach (var entry in machineBlueprint)
            {
                clone.Add(entry.Key, entry.Value);
            }

            return clone;
        }

        /// <summary>
        /// Adds a machine blueprint to the list of a level blueprint's machines to load with.
        /// <para>X, Y, and machineType are typically required, with machine dependent
        /// parameters as described in <see cref="MachineType.Create"/>.</para>
        /// </summary>
        /// <param name="machineType">The type of machine being added.</param>
        /// <param name="x">The x coordinate in tiles of the machine being added.</param>
        /// <param name="y">The y coordinate in tiles of the machine being added.</param>
        /// <param name="direction">The direction of the machine.</param>
        /// <returns>The dictionary that is the blueprint of the added machine being added.</returns>
        public Dictionary<string, object> AddMachine(MachineType machineType, int x, int y, Utility.Direction direction = null)
        {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object>
            {
                { "type", machineType.GetName() },
                { "x", x },
                { "y", y },
                { "direction", direction != null ? direction.GetName() : machineType.GetDefaultDirection().GetName() }
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }

        public Dictionary<string, object> AddMachine(Dictionary<string, object> machineBlueprint)
        {
            machineBlueprints.Add(machineBlueprint);
            return machineBlueprint;
        }
        
        
        /// <summary>
        /// Adds a dispenser machine blueprint to the list of a level blueprint's machines to load with.
        /// </summary>
        /// <param name="x">The x coordinate in tiles of the dispenser machine being added.</param>
        /// <param name="y">The y coordinate in tiles of the dispenser machine being added.</param>
        /// <param name="itemType">The itemType that the dispenser is dispensing.</param>
        /// <param name="direction">The direction of the machine.</param>
        /// <returns>The dictionary that is the blueprint of the added machine being added.</returns>
        public Dictionary<string, object> AddDispenser(int x, int y, ItemManager.ItemType itemType, Utility.Direction direction = null)
        {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object>
            {
                { "type", MachineType.DISPENSER.GetName() },
                { "x", x },
                { "y", y },
                { "direction", direction != null ? direction.GetName() : MachineType.DISPENSER.GetDefaultDirection().GetName() },
                { "itemType", itemType.GetName() }
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }

        /// <summary>
        /// Adds a customer machine blueprint to the list of a level blueprint's machines to load with.
        /// </summary>
        /// <param name="x">The x coordinate in tiles of the customer machine being added.</param>
        /// <param name="y">The y coordinate in tiles of the customer machine being added.</param>
        /// <param name="itemType">The itemType that the customer is looking to grab.</param>
        /// <param name="direction">The direction of the machine.</param>
        /// <returns>The dictionary that is the blueprint of the added machine being added.</returns>
        public Dictionary<string, object> AddCustomer(int x, int y, ItemManager.ItemType itemType, Utility.Direction direction = null)
        {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object>
            {
                { "type", MachineType.CUSTOMER.GetName() },
                { "x", x },
                { "y", y },
                { "direction", direction != null ? direction.GetName() : MachineType.CUSTOMER.GetDefaultDirection().GetName() },
                { "itemType", itemType.GetName() }
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }
        
        /// <summary>
        /// Adds crate blueprints to the list of a level blueprint's machines to load with.
        /// Only getting the x, y coordinates of the crates being added in a 2D space.
        /// </summary>
        /// <param name="coords">The X and Y coords of crates being added in a 2D space.</param>
        /// <returns>The dictionary that is the blueprint of the added crates being added.</returns>
        public Dictionary<string, object>[] AddCrates(params int[] coords)
        {
            // Checks if the inputted numbers fit the Crate machine's requirements of x & y
            if (coords.Length % 2 != 0)
            {
                throw new Exception("LevelInfo: AddCrates(): " +
                    "An odd number of inputs was given (" + coords.Length + ").");
            }

            Dictionary<string, object>[] arr = 
                new Dictionary<string, object>[coords.Length / 2];
            
            for (int i = 0; i < coords.Length; i += 2)
            {
                // AddCrates only gets the x & y coords that the crates will be inputted at
                arr[i / 2] = AddCrate(coords[i], coords[i + 1]);
            }

            return arr;
        }
        
        /// <summary>
        /// Adds crate blueprints to the list of a level blueprint's machines to load with.
        /// Only getting the x, y coordinates: the left-bottom-most crate is (0, 0), with rows denoting the y-axis going
        /// up while the x-axis increments along the x-axis in that row.
        /// </summary>
        /// <param name="rows"> represents the rows of crates and their positions. </param>
        /// <returns> A list of every Dictionary continaing the crate data. </returns>
        public Dictionary<string, object>[] AddCrates(params string[] rows)
        {
            // The crates are counted first so the result array can be sized before any blueprint
            // is added.
            int numCrates = 0;

            for (int i = 0; i < rows.Length; i++)
            {
                foreach (char letter in rows[i].ToCharArray()) // .ToCharArray() splits the "row" strings into single chars
                {
                    if (letter == 'X')
                    {
                        numCrates++;
                    }
                }
            }

            Dictionary<string, object>[] arr = new Dictionary<string, object>[numCrates];

            int arrIndex = 0;
            
            for (int i = 0; i < rows.Length; i++)
            {
                char[] row = rows[i].ToCharArray(); // .ToCharArray() splits the "row" strings into single chars
                
                for (int j = 0; j < row.Length; j++)
                {
                    if (row[j] == 'X')
                    {
                        // the Crate machine creation method takes care of offsets
                        arr[arrIndex++] = AddCrate(j, GetHeight() - i - 1); // i and j are flipped since we are taking in 2D grid as 1D strings 
                    }
                }
            }
            
            return arr;
        }

        /// <summary>
        /// Adds a crate blueprint to the list of a level blueprint's machines to load with.
        /// </summary>
        /// <param name="x">The x coordinate in tiles of the crate being added.</param>
        /// <param name="y">The y coordinate in tiles of the crate being added.</param>
        /// <returns>The dictionary that is the blueprint of the added machine being added.</returns>
        public Dictionary<string, object> AddCrate(int x, int y)
        {
            Dictionary<string, object> machineBlueprint = new Dictionary<string, object>
            {
                { "type", MachineType.CRATE.GetName() },
                { "x", x },
                { "y", y }
            };

            machineBlueprints.Add(machineBlueprint);

            return machineBlueprint;
        }


        /// <summary>
        /// Loads this level blueprint. Effectively sets the "current level" in <see cref="LevelInfo"/> to this level.
        /// </summary>
        public void Load()
        {
            // The old level is cleared while map, width and height still hold its values, since
            // ClearMap walks that grid and its decorations before they are replaced.
            ClearMap();
            
            placedMachines = new List<Machine>();
            independents = new List<IndependentManager.Independent>();
            map = new List<List<Machine>>();
            // The blueprint's box list is shared, not copied, so edits to the level's boxes also
            // change this blueprint.
            LevelInfo.boundingBoxes = boundingBoxes;
            
            LevelInfo.width = width;
            LevelInfo.height = height;
            
            backgroundDecoration = new List<GameObject>();
            
            GameObject floorPrefab = Resources.Load<GameObject>("3D/Prefabs/Background/Floor");
            GameObject leftWallPrefab = Resources.Load<GameObject>("3D/Prefabs/Background/LeftWall");
            GameObject leftWallCapPrefab = Resources.Load<GameObject>("3D/Prefabs/Background/LeftWallCap");
            GameObject rightWallPrefab = Resources.Load<GameObject>("3D/Prefabs/Background/RightWall");
            GameObject rightWallCapPrefab = Resources.Load<GameObject>("3D/Prefabs/Background/RightWallCap");
            GameObject wallCornerPrefab = Resources.Load<GameObject>("3D/Prefabs/Background/WallCorner");
            
            
            // The map is filled column by column with nulls, so map[x][y] exists for every tile
            // before any machine is placed on it.
            for(int i = 0; i < width; i++)
            {
                map.Add(new List<Machine>());
                for(int j = 0; j < height; j++)
                {
                    map[i].Add(null);
                }
            }
            
            timeTravelerCouldBeInLevel = false;

            foreach (Dictionary<string, object> machineBlueprint in machineBlueprints)
            {
                // A blueprint marks a time traveler only through an optional "timeTraveler" key;
                // an absent key counts as false, and any other value type makes the cast throw.
                bool machineIsTimeTraveler = 
                    machineBlueprint.ContainsKey("timeTraveler") && (bool) machineBlueprint["timeTraveler"];

                // indicates whether the level has time travelers before they are removed
                if (machineIsTimeTraveler)
                {
                    timeTravelerCouldBeInLevel = true;
                }

                // loads the machine if this is the previous attempt: otherwise ignores time travelers
                if (Main.lastLoadedLevelTimeTraveler || !machineIsTimeTraveler)
                {
                    CreateMachineBlueprint(machineBlueprint);
                }
            }

            // Decorations are optional in the JSON, so a missing list is skipped.
            if (decorationBlueprints != null)
            {
                foreach (Dictionary<string, object> decorationBlueprint in decorationBlueprints)
                {
                    CreateDecorationBlueprint(decorationBlueprint);
                }
            }
            

            if (!Main.IsPocketInstance)
            {
                if (SceneManager.GetActiveScene().name == "Gameplay")
                {
                    // The camera grows with the level size: a 6 by 8 level gives (6 + 8) / 4 + 1.5
                    // = 5.
                    Camera.main.orthographicSize = (LevelInfo.width + LevelInfo.height) / 4f + 1.5f;
                }
                else if (SceneManager.GetActiveScene().name != "LevelEditor")
                {
                    // For height 4 this gives a field of view of 35.
                    Camera.main.fieldOfView = 5 * GetHeight() + 15; // Wiggle value
                }
            }
            
            // The buttons exist only in the Gameplay scene; in any other scene ButtonInfo would
            // throw, so setup stops here.
            if (SceneManager.GetActiveScene().name != "Gameplay") return;
            
            buttonSet = new ButtonSet();
            
            buttonSet.playButton = new ButtonSet.ButtonInfo("PlayButton");
            // Listeners are removed before adding, so loading again in the same scene does not
            // hook the same handler up twice.
            buttonSet.playButton.button.onClick.RemoveAllListeners();
            buttonSet.playButton.button.onClick.AddListener(() => Main.PauseButtonClicked());

            buttonSet.undoButton = new ButtonSet.ButtonInfo("UndoButton");
            buttonSet.undoButton.button.onClick.RemoveAllListeners();
            buttonSet.undoButton.button.onClick.AddListener(() => Main.UndoButtonClicked());

            buttonSet.redoButton = new ButtonSet.ButtonInfo("RedoButton");
            buttonSet.redoButton.button.onClick.RemoveAllListeners();
            buttonSet.redoButton.button.onClick.AddListener(() => Main.RedoButtonClicked());

            buttonSet.restartButton = new ButtonSet.ButtonInfo("RestartButton");
            buttonSet.restartButton.button.onClick.RemoveAllListeners();
            buttonSet.restartButton.button.onClick.AddListener(() => Main.RestartButtonClicked());

            buttonSet.quitButton = new ButtonSet.ButtonInfo("QuitButton");
            buttonSet.quitButton.button.onClick.RemoveAllListeners();
            buttonSet.quitButton.button.onClick.AddListener(() => Main.QuitButtonClicked());

            buttonSet.settingsButton = new ButtonSet.ButtonInfo("SettingsButton");
            buttonSet.settingsButton.button.onClick.RemoveAllListeners();
            buttonSet.settingsButton.button.onClick.AddListener(() => OverlayManager.Instance.OnSettingsPressed());
        }


        /// <summary>
        /// Gets the width (x-axis) of the level, measured in tiles.
        /// </summary>
        /// <returns>Gets the width (x-axis) of the level, measured in tiles.</returns>
        public int GetWidth()
        {
            return width;
        }

        /// <summary>
        /// Gets the height (y-axis) of the level, measured in tiles.
        /// </summary>
        /// <returns>Gets the height (y-axis) of the level, measured in tiles.</returns>
        public int GetHeight()
        {
            return height;
        }
        

        /// <summary>
        /// Gets all the bounding rectangles that are defined in the level.
        /// </summary>
        /// <returns>A list of bounding rectangles defined in the level.</returns>
        public List<Utility.Rectangle> GetBoundingBoxes() { return boundingBoxes; }
        
        
        /// <summary>
        /// Gets all the machine blueprints in this level.
        /// </summary>
        /// <returns>A list of all the machine blueprints in this level.</returns>
        public List<Dictionary<string, object>> GetMachineBlueprints() { return machineBlueprints; }
        
        
        /// <summary>
        /// Returns whether this level blueprint was created to store time traveler machines.
        /// </summary>
        /// <returns>Whether this level blueprint was created to store time traveler machines.</returns>
        public bool GetTimeTravelerCouldBeInLevel()
        {
            foreach (var machineBlueprint in machineBlueprints)
            {
                if (machineBlueprint.ContainsKey("timeTraveler") && (bool)machineBlueprint["timeTraveler"])
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Creates a machine at the position given and with respective machine data from a blueprint.
        /// Each machine takes in different information.
        /// This also places the machine onto the map array.
        /// </summary>
        /// <param name="machineBlueprint"> represents a blueprint for a machine to be made in <see cref="LevelInfo"/>. </param>
        /// <returns>The machine created from the blueprint.</returns>
        public static Machine CreateMachineBlueprint(Dictionary<string, object> machineBlueprint)
        {
            // The machine is placed at the coordinates it reports after creation, not at the
            // blueprint's raw values, and without a CanPlace check.
            Machine output = MachineType.FromString((string)machineBlueprint["type"]).Create(machineBlueprint);
            
            LevelInfo.PutMachineUnsafe(output, output.GetX(), output.GetY());
            return output;
        }
        
        /// <summary>
        /// Creates a platter at the given x and y.
        /// <para>This platter will not be removed when moved, and will always look like at its x and y.</para>
        /// </summary>
        /// <param name="x">The x of the platter in tiles.</param>
        /// <param name="y">The y of the platter in tiles.</param>
        public static void CreatePlatter(int x, int y)
        {
            // Platters are kept in the independents list, not on the map, so CanPlace and
            // GetMachineAt do not see them.
            independents.Add(new IndependentManager.Platter(x, y));
        }
        
        /// <summary>
        /// Creates a decoration with the given blueprint in the background.
        /// </summary>
        /// <param name="decorationBlueprint">The decoration partial blueprint.</param>
        public static void CreateDecorationBlueprint(Dictionary<string, object> decorationBlueprint)
        {
            string path = (string)decorationBlueprint["path"];
            // JSON numbers may be parsed as whole or decimal values, so Convert is used in place
            // of a direct cast to float.
            float x = (float)Convert.ToDouble(decorationBlueprint["x"]);
            float y = (float)Convert.ToDouble(decorationBlueprint["y"]);
            float width = (float)Convert.ToDouble(decorationBlueprint["width"]);
            float height = (float)Convert.ToDouble(decorationBlueprint["height"]);

            GameObject gameObject = new GameObject("PhysicalSprite");
            SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            // Load the sprite from the Resources folder
            var sprite = Resources.Load<Sprite>(path);

            // Check if the sprite loaded successfully
            if (sprite == null)
            {
                // The empty object is destroyed before returning, so a missing sprite leaves
                // nothing in the scene.
                Object.Destroy(gameObject);
                Debug.LogError("Image not found at path 'Resources/" + path + "'.");
                return;
            }

            spriteRenderer.sprite = sprite;
            // The sprite is centered over its tile area: a decoration at x = 2 with width 3 is
            // centered at grid x 3. The small negative z puts it a little in front of the floor.
            spriteRenderer.transform.position = Utility.GridToWorld(x + (width - 1) / 2.0f, y + (height - 1) / 2.0f) + new Vector3(0, 0, -0.01f);
            
            backgroundDecoration.Add(gameObject);
        }
    }

    public class ButtonSet
    {
        public ButtonInfo playButton;
        public ButtonInfo undoButton;
        public ButtonInfo redoButton;
        public ButtonInfo restartButton;
        public ButtonInfo quitButton;
        public ButtonInfo settingsButton;
        
        public class ButtonInfo
        {
            public ButtonInfo(string gameObjectName)
            {
                // GameObject.Find only finds active objects, so a hidden button fails here and the
                // load throws.
                this.gameObject = GameObject.Find(gameObjectName);

                if (this.gameObject == null)
                {
                    throw new Exception("LevelInfo: LoadLevel(): " +
                                        "Could not locate button with name \"" + gameObjectName + "\".");
                }
                
                this.button = gameObject.GetComponent<Button>();
                
                if (this.button == null)
                {
                    throw new Exception("ButtonSet: ButtonInfo(): " +
                                        "Could not locate Button component from GameObject \"" + gameObjectName + "\".");
                }
                
                this.image = gameObject.GetComponent<Image>();
                
                if (this.image == null)
                {
                    throw new Exception("ButtonSet: ButtonInfo(): " +
                                        "Could not locate Image component from GameObject \"" + gameObjectName + "\".");
                }
                
            }
            
            
            public GameObject gameObject;
            public Button button;
            public Image image;
        }
    }
}
