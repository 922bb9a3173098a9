using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Newtonsoft.Json.Linq;

public static class MachineManager
{
    public static bool AreBlueprintsEqual(Dictionary<string, object> a, Dictionary<string, object> b)
    {
        if (ReferenceEquals(a, b))
            return true;

        if (a == null || b == null)
            return false;

        if (a.Count != b.Count)
            return false;

        foreach (var kvp in a)
        {
            if (!b.TryGetValue(kvp.Key, out object bValue))
                return false;

            if (!object.Equals(kvp.Value, bValue))
                return false;
        }

        return true;
    }

    [System.Serializable]
    public class MachineType
    {
        public static readonly MachineType CONVEYOR = new("Conveyor", typeof(Conveyor), 1, 1, new() { Utility.Direction.UP, Utility.Direction.LEFT, Utility.Direction.DOWN, Utility.Direction.ABOVE }, new() { Utility.Direction.RIGHT }, Utility.Direction.DOWN, false);
        public static readonly MachineType OVEN = new("Oven", typeof(Oven), 1, 1, new() { Utility.Direction.LEFT }, new() { Utility.Direction.RIGHT }, Utility.Direction.RIGHT, true);
        public static readonly MachineType DISPENSER = new("Dispenser", typeof(Dispenser), 1, 1, new() { Utility.Direction.LEFT }, new() { Utility.Direction.RIGHT }, Utility.Direction.DOWN, false, new() { { "itemType", ItemManager.ItemType.SUSHI.GetName() } });
        public static readonly MachineType CUSTOMER = new("Customer", typeof(Customer), 1, 1, new() { Utility.Direction.LEFT }, new() { Utility.Direction.RIGHT }, Utility.Direction.DOWN, false, new() { { "itemType", ItemManager.ItemType.SUSHI.GetName() } });
        public static readonly MachineType CRATE = new("Crate", typeof(Crate), 1, 1, new(), new(), Utility.Direction.RIGHT, false);
        public static readonly MachineType HEAT_SORTER = new("Heat Sorter", typeof(HeatSorter), 1, 1, new() { Utility.Direction.LEFT }, new() { Utility.Direction.DOWN, Utility.Direction.RIGHT, Utility.Direction.UP }, Utility.Direction.DOWN, true, new() { { "directionTemperatures", new JArray { "Cold", "Room", "Hot" } } });
        public static readonly MachineType COMBINER = new("Combiner", typeof(Combiner), 1, 1, new() { Utility.Direction.LEFT }, new() { Utility.Direction.RIGHT }, Utility.Direction.RIGHT, true, new() { { "ingredientTypes", new JArray { ItemManager.ItemType.RAW_SASHIMI.GetName(), ItemManager.ItemType.RICE.GetName() } }, { "outputType", ItemManager.ItemType.NIGIRI.GetName() } });
        public static readonly MachineType ICE = new("Ice", typeof(Ice), 1, 1, new() { Utility.Direction.RIGHT, Utility.Direction.DOWN, Utility.Direction.LEFT, Utility.Direction.UP, Utility.Direction.ABOVE }, new(), Utility.Direction.RIGHT, false);
        public static readonly MachineType LAME_FAITH_PLATE = new("Lame Faith Plate", typeof(LameFaithPlate), 1, 1, new() { Utility.Direction.RIGHT, Utility.Direction.DOWN, Utility.Direction.LEFT, Utility.Direction.UP, Utility.Direction.ABOVE }, new(), Utility.Direction.RIGHT, true);
        public static readonly MachineType CRAZY_FAITH_PLATE = new("Crazy Faith Plate", typeof(CrazyFaithPlate), 1, 1, new() { Utility.Direction.RIGHT, Utility.Direction.DOWN, Utility.Direction.LEFT, Utility.Direction.UP, Utility.Direction.ABOVE }, new(), Utility.Direction.RIGHT, true);
        public static readonly MachineType TIME_TRAVELER_CHILLING = new("Time Traveler Chilling", typeof(TimeTravelerChilling), 1, 1, new(), new(), Utility.Direction.RIGHT, false);
        public static readonly MachineType TOGGLER = new("Toggler", typeof(Toggler), 1, 1, new() { Utility.Direction.LEFT }, new() { Utility.Direction.UP, Utility.Direction.DOWN }, Utility.Direction.DOWN, true, new() { { "startFacingRight", false } });

        public static Dictionary<string, MachineType> MachineTypes = new Dictionary<string, MachineType>
        {
            { "Conveyor", CONVEYOR },
            { "Oven", OVEN },
            { "Dispenser", DISPENSER },
            { "Customer", CUSTOMER },
            { "Crate", CRATE },
            { "Heat Sorter", HEAT_SORTER },
            { "Combiner", COMBINER },
            { "Ice", ICE },
            { "Lame Faith Plate", LAME_FAITH_PLATE },
            { "Crazy Faith Plate", CRAZY_FAITH_PLATE },
            { "Time Traveler Chilling", TIME_TRAVELER_CHILLING },
            { "Toggler", TOGGLER }
        };

        private readonly string name;
        private readonly System.Type type;
        private readonly int width;
        private readonly int height;
        private readonly GameObject prefab;
        private readonly List<Utility.Direction> inputs;
        private readonly List<Utility.Direction> outputs;
        private readonly List<Utility.Path> conveyorPaths;
        private readonly Dictionary<string, object> defaultParameters;

        public static MachineType FromString(string name)
        {
            if (!MachineTypes.ContainsKey(name))
            {
                Debug.LogError("Dictionary MachineManager.MachineType.MachineTypes does not contain key '" + name + "'.");
                return null;
            }
            return MachineTypes[name];
        }

        private MachineType(string name, System.Type type, int width, int height, List<Utility.Direction> inputs, List<Utility.Direction> outputs, Utility.Direction defaultDirection, bool defaultDraggable, Dictionary<string, object> defaultParameters = null)
        {
            this.name = name;
            this.type = type;
            this.width = width;
            this.height = height;
            string prefabPath = "3D/Prefabs/" + name.Replace(" ", "");
            prefab = Resources.Load<GameObject>(prefabPath);
            if (prefab == null)
            {
                Debug.LogWarning($"Prefab missing for MachineType '{name}'. File path '{prefabPath}' does not seem to exist.");
            }
            this.inputs = inputs ?? new();
            this.outputs = outputs ?? new();
            conveyorPaths = new();
            foreach (Utility.Direction input in this.inputs)
            {
                if (Utility.Direction.CARDINAL.Contains(input))
                {
                    foreach (Utility.Direction output in this.outputs)
                    {
                        if (Utility.Direction.CARDINAL.Contains(output))
                        {
                            conveyorPaths.Add(Utility.Path.FromDirections(input, output));
                        }
                    }
                }
            }
            this.defaultParameters = defaultParameters ?? new();
            this.defaultParameters["type"] = GetName();
            this.defaultParameters["direction"] = defaultDirection.GetName();
            this.defaultParameters["draggable"] = defaultDraggable;
        }

        public string GetName()
        {
            return name;
        }

        public int GetWidth()
        {
            return width;
        }

        public int GetHeight()
        {
            return height;
        }

        public GameObject GetPrefab()
        {
            return prefab;
        }

        public List<Utility.Direction> GetInputs()
        {
            return inputs;
        }

        public List<Utility.Direction> GetOutputs()
        {
            return outputs;
        }

        public List<Utility.Path> GetConveyorPaths()
        {
            return conveyorPaths;
        }

        public Utility.Direction GetDefaultDirection()
        {
            return Utility.Direction.FromString((string)defaultParameters["direction"]);
        }

        public bool GetDefaultDraggable()
        {
            return (bool)defaultParameters["draggable"];
        }

        public Dictionary<string, object> GetDefaultParameters()
        {
            return defaultParameters;
        }

        public Machine Create(Dictionary<string, object> parameters)
        {
            return (Machine)Activator.CreateInstance(type, parameters);
        }
    }

    public abstract class Machine
    {
        protected readonly MachineType machineType;
        protected readonly GameObject gameObject;
        protected int x;
        protected int y;
        protected Utility.Direction direction;
        protected bool draggable;
        protected List<HeldItem> heldItems;
        protected List<Utility.Path> conveyorPaths;
        protected const float JunctionPriorityZBias = -0.005f;
        private const float DeadEndShrinkStart = 0.7f;
        private const float GrowInEnd = 0.3f;
        private const int ReferenceScales = 3;
        private bool colorConversionPending = true;

        public Machine(MachineType machineType, Dictionary<string, object> parameters)
        {
            this.machineType = machineType;
            gameObject = Object.Instantiate(machineType.GetPrefab());
            colorConversionPending = FlatColorIndexer.ApplyToHierarchy(gameObject);
            x = Convert.ToInt32(parameters["x"]);
            y = Convert.ToInt32(parameters["y"]);
            SetDirection(parameters.ContainsKey("direction") ? Utility.Direction.FromString((string)parameters["direction"]) : machineType.GetDefaultDirection());
            draggable = parameters.ContainsKey("draggable") ? (bool)parameters["draggable"] : machineType.GetDefaultDraggable();
            heldItems = new();
            UpdateVisualPosition();
        }

        public MachineType GetMachineType()
        {
            return machineType;
        }

        public Transform GetTransform()
        {
            return gameObject.transform;
        }

        public int GetX()
        {
            return x;
        }

        public int GetY()
        {
            return y;
        }

        public Vector3Int GetPosition()
        {
            return new(x, y);
        }

        public void SetPositionAndLerpVisual(Vector3Int newPosition)
        {
            if (!LevelInfo.CanPlace(GetMachineType(), newPosition.x, newPosition.y))
            {
                LerpToWorldPosition();
                return;
            }
            LevelInfo.RemoveMachineUnsafe(this);
            x = newPosition.x;
            y = newPosition.y;
            LevelInfo.PutMachineUnsafe(this, GetX(), GetY());
            LerpToWorldPosition();
            UpdateNeighborsSurroundings();
        }

        public void SetPosition(Vector3Int newPosition)
        {
            if (!LevelInfo.CanPlace(GetMachineType(), newPosition.x, newPosition.y))
            {
                UpdateVisualPosition();
                return;
            }
            LevelInfo.RemoveMachineUnsafe(this);
            x = newPosition.x;
            y = newPosition.y;
            LevelInfo.PutMachineUnsafe(this, GetX(), GetY());
            UpdateVisualPosition();
            UpdateNeighborsSurroundings();
        }

        public void LerpToWorldPosition()
        {
            Vector3 worldPos = Utility.GridToWorld(x,y);
            MachineMover.AddMachine(this, new Vector3(worldPos.x, worldPos.y, 0));
        }

        public void UpdateVisualPosition()
        {
            Vector3 worldPos = Utility.GridToWorld(x, y);
            gameObject.transform.position = new Vector3(worldPos.x, worldPos.y, 0);
        }

        public void SetX(int x)
        {
            this.x = x;
        }

        public void SetY(int y)
        {
            this.y = y;
        }

        public int GetWidth()
        {
            return machineType.GetWidth();
        }

        public int GetHeight()
        {
            return machineType.GetHeight();
        }

        public string GetName()
        {
            return machineType.GetName();
        }

        public Utility.Direction GetDirection()
        {
            return direction;
        }

        public void SetDirection(Utility.Direction direction)
        {
            this.direction = direction;
            gameObject.transform.Find("Rotate").rotation = Quaternion.Euler(0, 0, this.direction.GetAngle());
            conveyorPaths = new();
            foreach (Utility.Path path in GetMachineType().GetConveyorPaths())
            {
                conveyorPaths.Add(path.Clone().RotateToFace(this.direction));
            }
            UpdateSurroundings();
            UpdateNeighborsSurroundings();
        }

        public bool GetDraggable()
        {
            return draggable;
        }

        public void SetDraggable(bool draggable)
        {
            this.draggable = draggable;
        }

        public List<Utility.Direction> GetInputs()
        {
            List<Utility.Direction> inputs = new();
            foreach (Utility.Direction input in GetMachineType().GetInputs())
            {
                inputs.Add(input.Rotate(GetDirection()));
            }
            return inputs;
        }

        public List<Utility.Direction> GetInputsRaw()
        {
            return machineType.GetInputs();
        }

        public List<Utility.Direction> GetOutputs()
        {
            List<Utility.Direction> outputs = new();
            foreach (Utility.Direction output in GetMachineType().GetOutputs())
            {
                outputs.Add(output.Rotate(GetDirection()));
            }
            return outputs;
        }

        public List<Utility.Direction> GetOutputsRaw()
        {
            return machineType.GetOutputs();
        }

        public List<HeldItem> GetHeldItems()
        {
            return heldItems;
        }

        public HeldItem GetRecentHeldItem()
        {
            return heldItems[^1];
        }

        public virtual bool OutputsToLocation(Vector3Int location)
        {
            foreach (Utility.Direction direction in GetOutputs())
            {
                if (GetPosition() + direction.GetVector() == location)
                {
                    return true;
                }
            }
            return false;
        }

        public List<Utility.Path> GetConveyorPaths()
        {
            return conveyorPaths;
        }

        public virtual bool OutputsToDirection(Utility.Direction direction)
        {
            return GetOutputs().Contains(direction);
        }

        public bool InputsFromLocation(Vector3Int location)
        {
            foreach (Utility.Direction direction in GetInputs())
            {
                if (GetPosition() + direction.GetVector() == location)
                {
                    return true;
                }
            }
            return false;
        }

        public bool InputsFromDirection(Utility.Direction direction)
        {
            return GetInputs().Contains(direction);
        }

        public List<Machine> GetNeighbors()
        {
            return LevelInfo.GetNeighbors(GetPosition());
        }

        public void UpdateNeighborsSurroundings()
        {
            foreach (Machine neighbor in GetNeighbors())
            {
                neighbor.UpdateSurroundings();
            }
        }

        public virtual void GameUpdateStart()
        {
            for (int i = 0; i < heldItems.Count; i++)
            {
                heldItems[i].SetIsNew(false);
            }
        }

        public virtual bool GameUpdatePass()
        {
            bool moved = false;
            for (int i = 0; i < heldItems.Count; i++)
            {
                HeldItem item = heldItems[i];
                if (OutputToOutput(item))
                {
                    moved = true;
                    item.Remove();
                    heldItems.Remove(item);
                    i--;
                }
            }
            return moved;
        }

        public virtual void GameUpdateTick()
        {
            if (colorConversionPending)
            {
                colorConversionPending = FlatColorIndexer.ApplyToHierarchy(gameObject);
            }

            foreach (HeldItem item in heldItems)
            {
                item.UpdateVisualPosition();
            }
        }

        public virtual bool OutputToOutput(HeldItem heldItem)
        {
            if (heldItem.GetOutputDirection() == null)
            {
                return false;
            }
            return OutputToOutput(heldItem, GetPosition() + heldItem.GetOutputDirection().GetVector());
        }

        public virtual bool OutputToOutput(HeldItem heldItem, Vector3Int position)
        {
            if (heldItem.GetIsNew())
            {
                return false;
            }

            Machine to = LevelInfo.GetMachineAt(position);
            if (to == null)
            {
                return false;
            }

            return to.RequestItemTransfer(heldItem.GetItemType(), GetPosition());
        }

        public virtual bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from)
        {
            return RequestItemTransfer(itemType, from, false);
        }

        public virtual bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky)
        {
            bool hasSkyInput = fromSky && InputsFromDirection(Utility.Direction.ABOVE);
            if (!InputsFromLocation(from) && !hasSkyInput)
            {
                return false;
            }

            HeldItem item = AddItem(itemType);
            item.GenerateItemPath(from);
            return true;
        }

        public virtual HeldItem AddItem(ItemManager.ItemType itemType)
        {
            HeldItem heldItem = new(itemType, GetOutputs().Count > 0 ? GetOutputs()[0] : null, this);
            heldItems.Add(heldItem);
            return heldItem;
        }

        public virtual void RemoveItem(HeldItem heldItem)
        {
            heldItem.Remove();
            heldItems.Remove(heldItem);
        }

        public virtual void Reset()
        {
            while (heldItems.Count > 0)
            {
                RemoveItem(heldItems[0]);
            }
        }

        public virtual Dictionary<string, object> GenerateBlueprint()
        {
            Dictionary<string, object> blueprint = LevelInfo.LevelBlueprint.CloneMachineBlueprint(machineType.GetDefaultParameters());
            blueprint["direction"] = direction.GetName();
            blueprint["x"] = x;
            blueprint["y"] = y;
            blueprint["draggable"] = draggable;
            return blueprint;
        }

        public virtual bool GetSatisfied()
        {
            return true;
        }

        public virtual void UpdateSurroundings() { }

        public virtual void GenerateConveyorScaleMatrices(ConveyorScaleRenderer.ScaleListGroupPool scaleListGroupPool, bool forceIsolated = false)
        {
            List<Utility.Path> paths = GetPathsForScaleRendering(forceIsolated);
            float globalTime = TimeManager.conveyorTime * ReferenceScales % 1;
            Vector2 tile = GetRenderTile(forceIsolated);

            foreach (Utility.Path path in paths)
            {
                ConveyorScaleRenderer.ScaleListGroup scaleListGroup = scaleListGroupPool.NextGroup();
                float pathZ = GetPathZBias(path) + gameObject.transform.position.z;
                bool hasIncomingConnection = !forceIsolated && HasIncomingConnection(path);
                int scales = GetScaleCount(path);
                int start = hasIncomingConnection ? 0 : -1;

                for (int i = start; i < scales; i++)
                {
                    Vector3 p0 = GetSlotPoint(path, scales, i, globalTime);
                    Vector3 p1;
                    float scale = 1;
                    float alpha = 0;
                    float scaleZ = pathZ;

                    if (i == scales - 1)
                    {
                        p1 = GetNeighborSlotZero(path, globalTime, forceIsolated, out bool isDeadEnd, out float neighborZBias);
                        if (isDeadEnd)
                        {
                            scale = GetDeadEndSizeMultiplier(globalTime);
                        }
                        else
                        {
                            scaleZ = (pathZ + neighborZBias) / 2;
                        }
                    }
                    else
                    {
                        p1 = GetSlotPoint(path, scales, i + 1, globalTime);
                    }

                    if (i == start && !hasIncomingConnection)
                    {
                        scale *= GetGrowInSizeMultiplier(globalTime);
                        alpha = 1;
                    }

                    scaleListGroup.Add(tile, p0, p1, scale, alpha, scaleZ);
                }
            }
        }

        protected virtual float GetPathZBias(Utility.Path path)
        {
            List<Utility.Path> activePaths = GetConveyorPaths().FindAll(p => p.GetActive());
            List<Utility.Path> straightPaths = activePaths.FindAll(p => !p.IsCurved());
            List<Utility.Path> curvedPaths = activePaths.FindAll(p => p.IsCurved());

            Utility.Path junctionPriorityPath;
            if (straightPaths.Count > 0 && activePaths.Count > 1)
            {
                junctionPriorityPath = straightPaths[0];
            }
            else if (curvedPaths.Count >= 2)
            {
                junctionPriorityPath = curvedPaths.Find(IsLeftTurn) ?? curvedPaths[0];
            }
            else
            {
                junctionPriorityPath = null;
            }

            return ReferenceEquals(path, junctionPriorityPath) ? JunctionPriorityZBias : 0f;
        }

        private static bool IsLeftTurn(Utility.Path path)
        {
            float inputAngle = path.GetStartDirection().Flip().GetAngle();
            float outputAngle = path.GetEndDirection().GetAngle();
            return Mathf.DeltaAngle(inputAngle, outputAngle) > 0;
        }

        protected virtual List<Utility.Path> GetPathsForScaleRendering(bool forceIsolated)
        {
            return GetConveyorPaths().FindAll(path => path.GetActive());
        }

        protected Vector2 GetRenderTile(bool forceIsolated)
        {
            if (!forceIsolated)
            {
                return new Vector2(GetX(), GetY());
            }

            Vector3 position = gameObject.transform.position;
            return new Vector2(
                position.x + LevelInfo.GetWidth() / 2f - 0.5f,
                position.y + LevelInfo.GetHeight() / 2f - 0.5f
            );
        }

        private bool HasIncomingConnection(Utility.Path path)
        {
            Utility.Direction inputDirection = path.GetStartDirection();
            Machine incoming = LevelInfo.GetMachineAt(GetPosition() + inputDirection.GetVector());
            return incoming != null && incoming.OutputsToLocation(GetPosition());
        }

        private static float GetDeadEndSizeMultiplier(float globalTime)
        {
            if (globalTime < DeadEndShrinkStart) return 1;
            return 1 - Mathf.InverseLerp(DeadEndShrinkStart, 1, globalTime);
        }

        private static float GetGrowInSizeMultiplier(float globalTime)
        {
            if (globalTime > GrowInEnd) return 1;
            return Mathf.InverseLerp(0, GrowInEnd, globalTime);
        }

        private static int GetScaleCount(Utility.Path path)
        {
            return path.IsCurved() ? 2 : ReferenceScales;
        }

        private static Vector3 GetSlotPoint(Utility.Path path, int scales, int i, float globalTime)
        {
            return path.Get((i + globalTime) / scales);
        }

        private Vector3 GetNeighborSlotZero(Utility.Path path, float globalTime, bool forceIsolated, out bool isDeadEnd, out float neighborZBias)
        {
            isDeadEnd = false;
            neighborZBias = 0f;
            Utility.Direction outputDirection = path.GetEndDirection();
            Machine neighbor = forceIsolated ? null : LevelInfo.GetMachineAt(GetPosition() + outputDirection.GetVector());

            if (neighbor != null && neighbor.InputsFromDirection(outputDirection.Flip()))
            {
                Utility.Path incomingPath = Utility.Path.FindByStartDirection(
                    neighbor.GetConveyorPaths(),
                    outputDirection.Flip()
                );
                if (incomingPath != null)
                {
                    int neighborScales = GetScaleCount(incomingPath);
                    neighborZBias = neighbor.GetPathZBias(incomingPath);
                    return GetSlotPoint(incomingPath, neighborScales, 0, globalTime) + (Vector3)outputDirection.GetVector();
                }
            }

            isDeadEnd = true;
            int scales = GetScaleCount(path);
            return path.Get(1 + globalTime / scales);
        }

        public void Destroy()
        {
            Object.Destroy(gameObject);
        }

        public class HeldItem
        {
            private Machine machine;
            private ItemManager.ItemType itemType;
            private bool isNew;
            private GameObject plateGameObject;
            private Transform foodModelsHolder;
            private Utility.Path path;
            private Utility.Direction outputDirection;
            private Dictionary<ItemManager.Temperature, GameObject> temperatureEffects;
            private GameObject burntEffect;
            private bool colorConversionPending = true;

            public HeldItem(ItemManager.ItemType itemType, Utility.Direction outputDirection, Machine machine)
            {
                this.machine = machine;
                this.itemType = itemType;
                this.isNew = true;
                this.plateGameObject = Object.Instantiate(Resources.Load<GameObject>("3D/Prefabs/Food"), this.machine.gameObject.transform);
                colorConversionPending = FlatColorIndexer.ApplyToHierarchy(plateGameObject);
                foodModelsHolder = plateGameObject.transform.Find("Models");
                UpdateFoodModel();
                Transform temperatureEffectsTransform = plateGameObject.transform.Find("TemperatureEffects");
                this.temperatureEffects = new Dictionary<ItemManager.Temperature, GameObject>
                {
                    { ItemManager.Temperature.COLD, temperatureEffectsTransform.Find("Cold").gameObject },
                    { ItemManager.Temperature.ROOM, temperatureEffectsTransform.Find("Room").gameObject },
                    { ItemManager.Temperature.HOT, temperatureEffectsTransform.Find("Hot").gameObject }
                };
                burntEffect = temperatureEffectsTransform.Find("Burnt").gameObject;
                UpdateTemperatureEffects();
                path = null;
                this.outputDirection = outputDirection;
                GenerateItemPath();
            }

            public ItemManager.ItemType GetItemType()
            {
                return itemType;
            }

            public void SetItemType(ItemManager.ItemType itemType)
            {
                this.itemType = itemType;
                UpdateFoodModel();
                UpdateTemperatureEffects();
            }

            public bool GetIsNew()
            {
                return isNew;
            }

            public void SetIsNew(bool isNew)
            {
                this.isNew = isNew;
            }

            public Utility.Path GetPath()
            {
                return path;
            }

            public void SetPath(Utility.Path path)
            { 
                this.path = path;
            }

            public Utility.Direction GetOutputDirection()
            {
                return outputDirection;
            }

            public void SetOutputDirection(Utility.Direction direction)
            {
                outputDirection = direction;
            }

            public virtual void GenerateItemPath(Vector3 from, Vector3 to)
            {
                Utility.Direction inputDirection = Utility.Direction.GetDirectionTo(machine.GetPosition(), from);
                Utility.Direction outputDirection = Utility.Direction.GetDirectionTo(Vector3.zero, to);
                if (inputDirection == outputDirection)
                {
                    Vector3 curveControlOffset = (Vector3)outputDirection.GetVector() * 0.5f;
                    path = new Utility.Path(
                        inputDirection,
                        outputDirection,
                        new Vector3[]
                        {
                            curveControlOffset,
                            Vector3.zero,
                            curveControlOffset
                        }
                    );
                }
                else
                {
                    path = Utility.Path.FromDirections(inputDirection, outputDirection);
                }
            }

            public virtual void GenerateItemPath(Vector3 from)
            {
                if (GetOutputDirection() == null)
                {
                    return;
                }

                GenerateItemPath(from, GetOutputDirection().GetVector());
            }

            // heavenly path
            public virtual void GenerateItemPath()
            {
                if (GetOutputDirection() == null)
                {
                    return;
                }
                if (path == null)
                {
                    path = new Utility.Path(
                        GetOutputDirection().Flip(),
                        GetOutputDirection(),
                        new Vector3[]
                        {
                            -(Vector3)GetOutputDirection().GetVector() / 2,
                            (Vector3)GetOutputDirection().GetVector() / 2
                        }
                    );
                }
            }

            public virtual void Remove()
            {
                Object.Destroy(plateGameObject);
            }

            public Vector3 GetVisualPosition()
            {
                float fraction = isNew ? TimeManager.time : 1;
                Vector3 normalizedGridPos = Utility.GridToWorld(machine.GetPosition()) + new Vector3(0, 0, -0.03f);
                return path.Get(fraction, normalizedGridPos) + normalizedGridPos;
            }

            public void UpdateVisualPosition()
            {
                if (colorConversionPending)
                {
                    colorConversionPending = FlatColorIndexer.ApplyToHierarchy(plateGameObject);
                }

                plateGameObject.transform.position = GetVisualPosition();
            }

            private void UpdateTemperatureEffects()
            {
                bool isBurnt = itemType.GetIsBurnt();
                foreach (ItemManager.Temperature temperature in temperatureEffects.Keys)
                {
                    temperatureEffects[temperature].SetActive(!isBurnt && temperature == itemType.GetTemperature());
                }
                burntEffect.SetActive(isBurnt);
            }

            private void UpdateFoodModel()
            {
                string name = itemType.GetName().Replace(" ", "");
                foreach (Transform child in foodModelsHolder)
                {
                    child.gameObject.SetActive(child.name == name);
                }
            }
        }
    }

    public class Conveyor : Machine
    {
        protected readonly GameObject conveyorUp;
        protected readonly GameObject conveyorLeft;
        protected readonly GameObject conveyorDown;
        protected readonly GameObject conveyorNone;
        protected Dictionary<Utility.Direction, Utility.Path> conveyorPathsDictionary;

        public Conveyor(Dictionary<string, object> parameters) : base(MachineType.CONVEYOR, parameters)
        {
            conveyorUp = gameObject.transform.Find("Rotate").Find("ConveyorUp").gameObject;
            conveyorLeft = gameObject.transform.Find("Rotate").Find("ConveyorLeft").gameObject;
            conveyorDown = gameObject.transform.Find("Rotate").Find("ConveyorDown").gameObject;
            conveyorNone = gameObject.transform.Find("Rotate").Find("ConveyorNone").gameObject;

            UpdateSurroundings();
        }

        public override void UpdateSurroundings()
        {
            Dictionary<Utility.Direction, bool> outputInput = new() { { Utility.Direction.UP, false }, { Utility.Direction.LEFT, false }, { Utility.Direction.DOWN, false } };
            List<Utility.Direction> inputs = GetInputs();
            List<Utility.Direction> inputsRaw = GetInputsRaw();
            for (int i = 0; i < inputs.Count; i++)
            {
                Utility.Direction direction = inputs[i];
                Utility.Direction rawDirection = inputsRaw[i];
                Machine machine = LevelInfo.GetMachineAt(GetPosition() + direction.GetVector());
                if (machine != null && machine.OutputsToLocation(GetPosition()))
                {
                    outputInput[rawDirection] = true;
                }
            }
            conveyorUp?.SetActive(outputInput[Utility.Direction.UP]);
            conveyorLeft?.SetActive(outputInput[Utility.Direction.LEFT]);
            conveyorDown?.SetActive(outputInput[Utility.Direction.DOWN]);
            if (outputInput[Utility.Direction.UP] || outputInput[Utility.Direction.LEFT] || outputInput[Utility.Direction.DOWN])
            {
                conveyorNone?.SetActive(false);
            }
            else
            {
                conveyorNone?.SetActive(true);
            }

            bool noInput = !outputInput[Utility.Direction.UP] && !outputInput[Utility.Direction.LEFT] && !outputInput[Utility.Direction.DOWN];
            conveyorPathsDictionary = new();
            foreach (Utility.Direction rawDirection in outputInput.Keys)
            {
                Utility.Direction rotatedDirection = rawDirection.Rotate(GetDirection());

                Utility.Path path = Utility.Path.FindByStartDirection(GetConveyorPaths(), rotatedDirection);
                bool setActive = noInput ? rawDirection == Utility.Direction.LEFT : outputInput[rawDirection];
                path?.SetActive(setActive);

                conveyorPathsDictionary.Add(rawDirection, path);
            }
        }

        protected override float GetPathZBias(Utility.Path path)
        {
            bool IsActive(Utility.Direction rawDirection)
            {
                return conveyorPathsDictionary.TryGetValue(rawDirection, out Utility.Path candidate) && candidate != null && candidate.GetActive();
            }

            bool hasLeft = IsActive(Utility.Direction.LEFT);
            bool hasUp = IsActive(Utility.Direction.UP);
            bool hasDown = IsActive(Utility.Direction.DOWN);

            Utility.Path junctionPriorityPath;
            if (hasLeft && (hasUp || hasDown))
            {
                junctionPriorityPath = conveyorPathsDictionary[Utility.Direction.LEFT];
            }
            else if (hasUp && hasDown)
            {
                junctionPriorityPath = conveyorPathsDictionary[Utility.Direction.UP];
            }
            else
            {
                junctionPriorityPath = null;
            }

            return ReferenceEquals(path, junctionPriorityPath) ? JunctionPriorityZBias : 0f;
        }

        protected override List<Utility.Path> GetPathsForScaleRendering(bool forceIsolated)
        {
            if (!forceIsolated)
            {
                return base.GetPathsForScaleRendering(false);
            }

            if (!conveyorPathsDictionary.TryGetValue(Utility.Direction.LEFT, out Utility.Path leftPath) || leftPath == null)
            {
                return new List<Utility.Path>();
            }

            return new List<Utility.Path> { leftPath };
        }

        public override void GameUpdateTick()
        {
            MergeCoincidentHeldItems();
            base.GameUpdateTick();
        }

        private void MergeCoincidentHeldItems()
        {
            for (int i = 0; i < heldItems.Count; i++)
            {
                HeldItem focusItem = heldItems[i];

                for (int j = i + 1; j < heldItems.Count; j++)
                {
                    HeldItem otherItem = heldItems[j];
                    if (TryMergeItems(focusItem, otherItem, heldItems))
                    {
                        i = -1;
                        break;
                    }
                }
            }

            MergeCoincidentHeldItemsWithNeighbors();
        }

        private void MergeCoincidentHeldItemsWithNeighbors()
        {
            foreach (Utility.Direction output in GetOutputs())
            {
                Conveyor neighborConveyor = LevelInfo.GetMachineAt(GetPosition() + output.GetVector()) as Conveyor;
                if (neighborConveyor != null)
                {
                    List<HeldItem> neighborItems = neighborConveyor.GetHeldItems();
                    for (int i = 0; i < heldItems.Count; i++)
                    {
                        TryMergeItems(heldItems[i], neighborItems, neighborItems);
                    }
                }
            }
        }

        private static bool TryMergeItems(HeldItem focusItem, HeldItem mergeItem, List<HeldItem> removeFrom)
        {
            float margin = .01f;
            if (Vector3.Distance(focusItem.GetVisualPosition(), mergeItem.GetVisualPosition()) > margin)
            {
                return false;
            }

            List<ItemManager.ItemType> ingredientTypes = new List<ItemManager.ItemType>();
            ingredientTypes.Add(focusItem.GetItemType());
            ingredientTypes.Add(mergeItem.GetItemType());
            ItemManager.ItemType result = ItemManager.ItemType.GetCraftingResult(ingredientTypes);
            focusItem.SetItemType(result);
            mergeItem.Remove();
            removeFrom.Remove(mergeItem);
            return true;
        }

        private static bool TryMergeItems(HeldItem focusItem, List<HeldItem> candidates, List<HeldItem> removeFrom)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                if (TryMergeItems(focusItem, candidates[i], removeFrom))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool GameUpdatePass()
        {
            MergeCoincidentHeldItems();
            return base.GameUpdatePass();
        }
    }

    public class Oven : Machine
    {
        protected bool cookedItem;

        public Oven(Dictionary<string,object> parameters) : base(MachineType.OVEN, parameters)
        {
            cookedItem = false;
        }

        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky)
        {
            bool wasSuccessful = base.RequestItemTransfer(itemType, from, fromSky);
            if (wasSuccessful)
            {
                cookedItem = false;
            }
            return wasSuccessful;
        }

        public override void GameUpdateTick()
        {
            base.GameUpdateTick();

            if (!cookedItem && TimeManager.time >= 0.5f)
            {
                for (int i = 0; i < heldItems.Count; i++)
                {
                    HeldItem item = heldItems[i];
                    ItemManager.ItemType cooking = item.GetItemType().GetCookingResult();
                    if (cooking == null)
                    {
                        item.Remove();
                        heldItems.Remove(item);
                        i--;
                    }
                    else
                    {
                        item.SetItemType(cooking);
                    }
                    cookedItem = true;
                }
            }
        }
    }

    public class Dispenser : Machine
    {
        protected ItemManager.ItemType itemType;

        public Dispenser(Dictionary<string, object> parameters) : base(MachineType.DISPENSER, parameters)
        {
            itemType = ItemManager.ItemType.FromString((string)parameters["itemType"]);
            if (itemType != null)
            {
                AddItem(itemType);
            }
        }

        public override void Reset()
        {
            while (heldItems.Count > 0)
            {
                RemoveItem(heldItems[0]);
            }

            if (itemType != null)
            {
                AddItem(itemType);
            }
        }

        public void SetItem(ItemManager.ItemType itemType)
        {
            this.itemType = itemType;
            Reset();
        }

        public override Dictionary<string,object> GenerateBlueprint()
        {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["itemType"] = itemType?.GetName();
            return blueprint;
        }
    }

    public class Customer : Machine
    {
        protected ItemManager.ItemType itemType;
        protected bool satisfied;
        protected readonly GameObject wordBubbleGameObject;
        protected readonly SpriteRenderer itemSpriteRenderer;

        public Customer(Dictionary<string,object> parameters) : base(MachineType.CUSTOMER, parameters)
        {
            wordBubbleGameObject = gameObject.transform.Find("Rotate").Find("WordBubble").gameObject;
            itemSpriteRenderer = gameObject.transform.Find("Rotate").Find("WordBubble").Find("Item").GetComponent<SpriteRenderer>();

            SetItem(ItemManager.ItemType.FromString((string)parameters["itemType"]));
            satisfied = false;
        }

        public override void Reset()
        {
            base.Reset();
            satisfied = false;
            itemSpriteRenderer.enabled = true;
            wordBubbleGameObject.SetActive(true);
        }

        public override bool GetSatisfied()
        {
            return satisfied;
        }

        public void SetItem(ItemManager.ItemType itemType)
        {
            this.itemType = itemType;
            if (this.itemType != null)
            {
                itemSpriteRenderer.sprite = itemType.GetSprite();
                itemSpriteRenderer.enabled = true;
                wordBubbleGameObject.SetActive(true);
            }
            else
            {
                itemSpriteRenderer.enabled = false;
                wordBubbleGameObject.SetActive(false);
            }
        }

        public override void GameUpdateTick()
        {
            base.GameUpdateTick();

            if (satisfied)
            {
                return;
            }

            for (int i = 0; i < heldItems.Count; i++)
            {
                HeldItem item = heldItems[i];
                if (item.GetItemType() == itemType && TimeManager.time >= 0.25f)
                {
                    item.Remove();
                    heldItems.Remove(item);
                    satisfied = true;
                    itemSpriteRenderer.enabled = false;
                    wordBubbleGameObject.SetActive(false);
                    i--;
                }
            }
        }

        public override Dictionary<string, object> GenerateBlueprint()
        {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["itemType"] = itemType?.GetName();
            return blueprint;
        }
    }

    public class Crate : Machine
    {
        public Crate(Dictionary<string, object> parameters) : base(MachineType.CRATE, parameters)
        {
            ApplyRandomRotation();
        }

        private void ApplyRandomRotation()
        {
            float randomRotation = (float)new System.Random(HashTile(GetX(), GetY())).NextDouble() * 360f;
            gameObject.transform.Find("Rotate").rotation = Quaternion.Euler(0, 0, randomRotation);
        }

        private static int HashTile(int x, int y)
        {
            int hash = x * 374761393 + y * 668265263;
            hash = (hash ^ (int)((uint)hash >> 15)) * -2048144777;
            hash = (hash ^ (int)((uint)hash >> 13)) * -1028477379;
            return hash ^ (int)((uint)hash >> 16);
        }

        public override bool GameUpdatePass()
        {
            return false;
        }
    }

    public class TimeTravelerChilling : Machine
    {
        public TimeTravelerChilling(Dictionary<string, object> parameters) : base(MachineType.TIME_TRAVELER_CHILLING, parameters)
        {
        }

        public override bool GameUpdatePass()
        {
            return false;
        }
    }

    public class HeatSorter : Machine
    {
        public abstract class SortingType
        {
            public static SortingType HOT = new TemperatureSortingType(ItemManager.Temperature.HOT, 143, 12, 2);
            public static SortingType ROOM = new TemperatureSortingType(ItemManager.Temperature.ROOM, 255, 166, 44);
            public static SortingType COLD = new TemperatureSortingType(ItemManager.Temperature.COLD, 5, 159, 255);
            public static SortingType NULL = new TemperatureSortingType(ItemManager.Temperature.NULL, 255, 0, 255);

            public static Dictionary<string, SortingType> SortingTypes = new Dictionary<string, SortingType>
            {
                { "Hot", HOT },
                { "Room", ROOM },
                { "Cold", COLD },
                { "Null", NULL },
            };

            public static SortingType FromString(string name)
            {
                return SortingTypes[name];
            }

            private readonly Sprite sprite;
            private readonly Color color;

            public abstract bool Compare(ItemManager.ItemType itemType);

            protected SortingType(Sprite sprite) : this(sprite, 18, 18, 18) { }
            protected SortingType(Sprite sprite, float r, float g, float b)
            {
                this.sprite = sprite;
                this.color = new Color(r / 255, g / 255, b / 255);
            }

            public Sprite GetSprite()
            {
                return sprite;
            }

            public Color GetColor()
            {
                return color;
            }

            public static bool SortingTypeListContains(List<SortingType> sortingTypeList, ItemManager.ItemType itemType)
            {
                foreach (SortingType type in sortingTypeList)
                {
                    if (type.Compare(itemType))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected class TemperatureSortingType : SortingType
        {
            private readonly ItemManager.Temperature temperature;

            public TemperatureSortingType(ItemManager.Temperature temperature, float r, float g, float b) : base(temperature.GetSprite(), r, g, b)
            {
                this.temperature = temperature;
            }

            public override bool Compare(ItemManager.ItemType itemType)
            {
                return itemType.GetTemperature() == temperature;
            }
        }

        private readonly List<SortingType> directionTemperatures;
        private readonly JArray directionTemperaturesJArray;

        private static List<SortingType> ParseSortingTypeList(JArray jArray)
        {
            List<SortingType> result = new List<SortingType>();
            for (int i = 0; i < jArray.Count; i++)
            {
                result.Add(SortingType.FromString((string)jArray[i]));
            }
            return result;
        }

        public HeatSorter(Dictionary<string, object> parameters) : base(MachineType.HEAT_SORTER, parameters)
        {
            directionTemperaturesJArray = (JArray)parameters["directionTemperatures"];
            directionTemperatures = ParseSortingTypeList(directionTemperaturesJArray);
            for (int i = 0; i < directionTemperatures.Count; i++)
            {
                NewSide((i - 1) * 90, directionTemperatures[i]);
            }
            UpdateSurroundings();
        }

        private bool IsOutputOpen(int index)
        {
            return directionTemperatures[index] != SortingType.NULL;
        }

        public override bool OutputsToDirection(Utility.Direction direction)
        {
            List<Utility.Direction> outputs = GetOutputs();
            for (int i = 0; i < outputs.Count; i++)
            {
                if (outputs[i] == direction && IsOutputOpen(i))
                    return true;
            }
            return false;
        }

        public override bool OutputsToLocation(Vector3Int location)
        {
            List<Utility.Direction> outputs = GetOutputs();
            for (int i = 0; i < outputs.Count; i++)
            {
                if (IsOutputOpen(i) && GetPosition() + outputs[i].GetVector() == location)
                    return true;
            }
            return false;
        }

        public override void UpdateSurroundings()
        {
            if (directionTemperatures == null) { return; }
            List<Utility.Direction> outputs = GetOutputs();
            for (int i = 0; i < outputs.Count; i++)
            {
                Utility.Direction dir = outputs[i];
                GetConveyorPaths().Find(p => p.GetEndDirection() == dir)?.SetActive(IsOutputOpen(i));
            }
        }

        private void NewSide(int rotation, SortingType sortingType)
        {
            GameObject newSide = Object.Instantiate(Resources.Load<GameObject>("3D/Prefabs/MachineSide" + (sortingType == SortingType.NULL ? "Closed" : "Open")));
            FlatColorIndexer.ApplyToHierarchy(newSide);
            Transform transform = newSide.transform;
            transform.position = new Vector3(GetTransform().position.x, GetTransform().position.y, 0);
            transform.SetParent(GetTransform().Find("Rotate"));
            transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));

            if (sortingType == SortingType.NULL)
            {
                return;
            }
            newSide.transform.Find("Side").gameObject.GetComponent<MeshRenderer>().materials[1].color = sortingType.GetColor();

            SpriteRenderer sortIndicator = new GameObject("Sort Indicator " + rotation).AddComponent<SpriteRenderer>();
            sortIndicator.sprite = sortingType.GetSprite();
            sortIndicator.sortingOrder = 30;
            Transform indicatorTransform = sortIndicator.transform;
            indicatorTransform.SetParent(transform);
            indicatorTransform.localPosition = new Vector3(0.25f, 0, -0.501f);
        }

        public override Dictionary<string, object> GenerateBlueprint()
        {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["directionTemperatures"] = directionTemperaturesJArray;
            return blueprint;
        }

        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky)
        {
            bool wasSuccessful = base.RequestItemTransfer(itemType, from, fromSky);
            if (!wasSuccessful)
            {
                return false;
            }
            HeldItem heldItem = GetRecentHeldItem();
            
            Utility.Direction outputDirection = null;
            for (int i = 0; i < directionTemperatures.Count; i++)
            {
                if (directionTemperatures[i].Compare(itemType))
                {
                    outputDirection = GetOutputs()[i];
                    break;
                }
            }
            heldItem.SetOutputDirection(outputDirection);
            if (heldItem.GetOutputDirection() != null)
            {
                heldItem.GenerateItemPath(from, heldItem.GetOutputDirection().GetVector());
            }
            else
            {
                heldItem.SetPath(new Utility.Path(GetInputs()[0], GetInputs()[0].Flip(), 0, 0.5f, new Vector3[] { (Vector3)GetInputs()[0].GetVector() / 2, Vector3.zero }));
            }
            return wasSuccessful;
        }
    }

    public class Combiner : Machine
    {
        protected Dictionary<ItemManager.ItemType, int> inventory;
        protected HeldItem outputItem;
        public readonly ItemManager.ItemType[] ingredientTypes;
        public readonly ItemManager.ItemType outputType;

        public Combiner(Dictionary<string, object> parameters) : base(MachineType.COMBINER, parameters)
        {
            inventory = new Dictionary<ItemManager.ItemType, int>();

            JArray ingredientTypesJArray = (JArray)parameters["ingredientTypes"];
            List <ItemManager.ItemType> ingredientTypesList = new List<ItemManager.ItemType>();
            foreach (string name in ingredientTypesJArray.Select(token => (string)token))
            {
                ingredientTypesList.Add(ItemManager.ItemType.FromString(name));
            }
            ingredientTypes = ingredientTypesList.ToArray();
            outputType = ItemManager.ItemType.FromString((string)parameters["outputType"]);
        }

        public override void Reset()
        {
            base.Reset();
            inventory.Clear();
        }

        public override Dictionary<string, object> GenerateBlueprint()
        {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["ingredientTypes"] = new JArray(ingredientTypes.Select(type => type.GetName()));
            blueprint["outputType"] = outputType.GetName();
            return blueprint;
        }

        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky)
        {
            bool wasSuccessful = base.RequestItemTransfer(itemType, from, fromSky);
            if (wasSuccessful)
            {
                int count = 0;
                if (inventory.TryGetValue(itemType, out int current))
                {
                    count = current;
                }
                inventory[itemType] = count + 1;
            }
            return wasSuccessful;
        }

        public override void GameUpdateTick()
        {
            base.GameUpdateTick();

            bool canCraft = true;
            foreach (ItemManager.ItemType type in ingredientTypes)
            {
                if (!inventory.TryGetValue(type, out int count) || count <= 0)
                {
                    canCraft = false;
                    break;
                }
            }

            if (TimeManager.time >= 0.5f)
            {
                for (int i = 0; i < heldItems.Count; i++)
                {
                    HeldItem item = heldItems[i];
                    if (canCraft)
                    {
                        item.SetItemType(outputType);
                        foreach (ItemManager.ItemType type in ingredientTypes)
                        {
                            inventory[type]--;
                        }
                        outputItem = item;
                        canCraft = false;
                    }
                    else if (item != outputItem)
                    {
                        item.Remove();
                        heldItems.Remove(item);
                        i--;
                    }
                }
            }
        }
    }

    public abstract class FaithPlate : Machine
    {
        protected int launchDistance;
        protected bool jumpAnimation;

        public FaithPlate(MachineType machineType, Dictionary<string, object> parameters, int launchDistance, bool jumpAnimation = true) : base(machineType, parameters)
        {
            this.launchDistance = launchDistance;
            this.jumpAnimation = jumpAnimation;
        }

        public int GetLaunchDistance()
        {
            return launchDistance;
        }

        public override bool GameUpdatePass()
        {
            bool moved = false;
            for (int i = 0; i < heldItems.Count; i++)
            {
                HeldItem item = heldItems[i];
                Vector3Int position = item.GetOutputDirection().GetVector() * launchDistance + GetPosition();
                if (OutputToOutput(item, position))
                {
                    moved = true;
                    item.Remove();
                    heldItems.Remove(item);
                    i--;
                }
            }
            return moved;
        }

        public override bool OutputToOutput(HeldItem heldItem)
        {
            return OutputToOutput(heldItem, GetPosition() + heldItem.GetOutputDirection().GetVector() * launchDistance);
        }
        public override bool OutputToOutput(HeldItem heldItem, Vector3Int position)
        {
            if (heldItem.GetIsNew())
            {
                return false;
            }

            Machine to = LevelInfo.GetMachineAt(position);
            if (to == null)
            {
                return false;
            }

            Utility.Direction direction = Utility.Direction.GetDirectionTo(position, GetPosition());
            bool wasSuccessful = to.RequestItemTransfer(heldItem.GetItemType(), position + direction.GetVector(), true);
            if (wasSuccessful)
            {
                Utility.Path path = to.GetRecentHeldItem().GetPath();
                path.SetStartPoint(path.GetStartPoint() * launchDistance);
                path.SetSegmentVerticalAnimation(0, jumpAnimation ? Utility.Path.VerticalAnimation.JumpyStart : Utility.Path.VerticalAnimation.Off);

                to.GetRecentHeldItem().UpdateVisualPosition();
            }

            return wasSuccessful;
        }

        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky)
        {
            bool wasSuccessful = base.RequestItemTransfer(itemType, from, fromSky);
            if (!wasSuccessful)
            {
                return wasSuccessful;
            }
            HeldItem heldItem = GetRecentHeldItem();

            Utility.Direction outputDirection = Utility.Direction.GetDirectionTo(from, GetPosition());
            heldItem.SetOutputDirection(outputDirection);
            Machine outputMachine = LevelInfo.GetMachineAt(GetPosition() + heldItem.GetOutputDirection().GetVector() * launchDistance);
            if (outputMachine != null && (outputMachine.InputsFromDirection(Utility.Direction.GetDirectionTo(outputMachine.GetPosition(), GetPosition())) ||
                    outputMachine.InputsFromDirection(Utility.Direction.ABOVE)))
            {

                heldItem.SetPath(new Utility.Path(
                    heldItem.GetOutputDirection().Flip(),
                    heldItem.GetOutputDirection(),
                    new float[] { 0, 0.5f, 1 },
                    new Vector3[]
                    {
                        ((Vector3)from - GetPosition()) / 2,
                        new Vector3(0, 0, 0),
                        ((Vector3)from - GetPosition()) * -launchDistance / 2,

                    }
                    ).SetSegmentVerticalAnimation(1, jumpAnimation ? Utility.Path.VerticalAnimation.JumpyHop : Utility.Path.VerticalAnimation.Off));
            }
            else
            {
                heldItem.SetPath(new Utility.Path(
                    heldItem.GetOutputDirection().Flip(),
                    heldItem.GetOutputDirection(),
                    new float[] { 0, 0.5f, 1 },
                    new Vector3[]
                    {
                        ((Vector3)from - GetPosition()) / 2,
                        new Vector3(0, 0, 0),
                        ((Vector3)from - GetPosition()) * -launchDistance,
                    }
                    ).SetSegmentVerticalAnimation(1, jumpAnimation ? Utility.Path.VerticalAnimation.JumpyLow : Utility.Path.VerticalAnimation.Off));
            }

            return wasSuccessful;
        }
    }

    public class Ice : FaithPlate
    {
        protected bool frozeItem;

        public Ice(Dictionary<string, object> parameters) : base(MachineType.ICE, parameters, 1, false)
        {
            frozeItem = false;
        }

        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky)
        {
            bool wasSuccessful = base.RequestItemTransfer(itemType, from, fromSky);
            if (wasSuccessful)
            {
                frozeItem = false;
            }
            return wasSuccessful;
        }

        public override void GameUpdateTick()
        {
            base.GameUpdateTick();

            if (!frozeItem && TimeManager.time >= 0.5f)
            {
                for (int i = 0; i < heldItems.Count; i++)
                {
                    HeldItem item = heldItems[i];
                    ItemManager.ItemType freezing = item.GetItemType().GetFreezingResult();
                    if (freezing != null)
                    {
                        item.SetItemType(freezing);
                    }
                    frozeItem = true;
                }
            }
        }
    }

    public class LameFaithPlate : FaithPlate
    {
        public LameFaithPlate(Dictionary<string, object> parameters) : base(MachineType.LAME_FAITH_PLATE, parameters, 2)
        {
        }
    }

    public class CrazyFaithPlate : FaithPlate
    {
        public CrazyFaithPlate(Dictionary<string, object> parameters) : base(MachineType.CRAZY_FAITH_PLATE, parameters, 3)
        {
        }
    }

    public class Toggler : Machine
    {
        private readonly bool startFacingRight;

        private readonly SpriteRenderer arrow;
        private bool facingRight;

        public Toggler(Dictionary<string, object> parameters) : base(MachineType.TOGGLER, parameters)
        {
            startFacingRight = (bool)parameters["startFacingRight"];

            arrow = gameObject.transform.Find("Rotate").Find("Arrow").GetComponent<SpriteRenderer>();
            SetFacing(startFacingRight, true);
        }

        public override bool RequestItemTransfer(ItemManager.ItemType itemType, Vector3Int from, bool fromSky)
        {
            bool wasSuccessful = base.RequestItemTransfer(itemType, from, fromSky);
            if (!wasSuccessful)
            {
                return false;
            }
            HeldItem item = GetRecentHeldItem();

            // set output
            if (facingRight)
            {
                item.SetOutputDirection(GetOutputs()[0]);
            }
            else
            {
                item.SetOutputDirection(GetOutputs()[1]);
            }

            item.GenerateItemPath(from, item.GetOutputDirection().GetVector());

            SetFacing(!facingRight, false);
            return wasSuccessful;
        }

        public override void Reset()
        {
            base.Reset();
            SetFacing(startFacingRight, true);
        }

        public void SetFacing(bool facingRight, bool updateVisuals)
        {
            this.facingRight = facingRight;
            if (updateVisuals)
            {
                arrow.transform.localScale = new Vector3(facingRight ? -1 : 1, 1, 1);
            }
        }

        public bool GetArrowScaleFacingRight()
        {
            return arrow.transform.localScale.x < 0;
        }

        public override void GameUpdateTick()
        {
            base.GameUpdateTick();
            if (TimeManager.time >= 0.5 && TimeManager.prevTime < 0.5 && GetArrowScaleFacingRight() != facingRight)
            {
                SetFacing(facingRight, true);
            }
        }

        public override Dictionary<string, object> GenerateBlueprint()
        {
            Dictionary<string, object> blueprint = base.GenerateBlueprint();
            blueprint["startFacingRight"] = startFacingRight;
            return blueprint;
        }
    }

    public static class MachineMover
    {
        public static void AddMachine(MachineManager.Machine machine, Vector3 targetPosition)
        {
            machinesToMove[machine.GetTransform()] = targetPosition;
        }

        public static Dictionary<Transform, Vector3> machinesToMove = new Dictionary<Transform, Vector3>();
        private static float interpolationSpeed = .75f;

        public static void ReturnMachines()
        {
            foreach (Transform key in machinesToMove.Keys.ToList())
            {
                if (key == null)
                {
                    machinesToMove.Remove(key);
                    continue;
                }

                Vector3 targetPosition = machinesToMove[key];
                key.position = Vector3.Lerp(key.position, targetPosition, interpolationSpeed);

                float removeMargin = .001f;
                if ((key.position - targetPosition).magnitude < removeMargin)
                {
                    machinesToMove.Remove(key);
                }
            }
        }
    }
}
