using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Scales are spread over 8 material lists. These are paired into 4 groups, and the groups into 2
/// pools, so neighbouring scales alternate materials.
/// </summary>
public static class ConveyorScaleRenderer {
  private static Mesh _tailMesh = null;
  private static Mesh _bodyMesh = null;
  private static Mesh _tipMesh = null;

  private static void SetupMeshes() {
    if (_tailMesh == null) {
      _tailMesh = Resources.Load<Mesh>("3D/ConveyorArt/ScaleTail");
    }
    if (_bodyMesh == null) {
      _bodyMesh = Resources.Load<Mesh>("3D/ConveyorArt/ScaleBody");  
    }
    if (_tipMesh == null) {
      _tipMesh = Resources.Load<Mesh>("3D/ConveyorArt/ScaleTip");  
    }
  }
  
  /// <summary>
  /// Order matters, because the groups and pools below pick their lists by index.
  /// </summary>
  private static readonly List<ScaleList> ScaleLists = new List<ScaleList>() {
    new ScaleList("3D/ConveyorArt/Mat1"),
    new ScaleList("3D/ConveyorArt/Mat2"),
    new ScaleList("3D/ConveyorArt/Mat3"),
    new ScaleList("3D/ConveyorArt/Mat4"),
    new ScaleList("3D/ConveyorArt/Mat5"),
    new ScaleList("3D/ConveyorArt/Mat6"),
    new ScaleList("3D/ConveyorArt/Mat7"),
    new ScaleList("3D/ConveyorArt/Mat8"),
  };
  
  private static readonly List<ScaleListGroup> ScaleListGroups = new List<ScaleListGroup>() {
    new ScaleListGroup(ScaleLists[0], ScaleLists[1]),
    new ScaleListGroup(ScaleLists[2], ScaleLists[3]),
    new ScaleListGroup(ScaleLists[4], ScaleLists[5]),
    new ScaleListGroup(ScaleLists[6], ScaleLists[7]),
  };

  private static readonly List<ScaleListGroupPool> ScaleListGroupPools = new List<ScaleListGroupPool>() {
    new ScaleListGroupPool(ScaleListGroups[0], ScaleListGroups[1]),
    new ScaleListGroupPool(ScaleListGroups[2], ScaleListGroups[3])
  };

  public class ScaleListGroup {
    private List<ScaleList> scaleListGroup = new List<ScaleList>();
    
    public ScaleListGroup(ScaleList scaleList1, ScaleList scaleList2) {
      scaleListGroup.Add(scaleList1);
      scaleListGroup.Add(scaleList2);
    }
    
    public int insideOffset = 0;
    
    /// <summary>
    /// Each call goes to the other list in the pair in turn: the 1st to list 0, the 2nd to list 1,
    /// the 3rd to list 0.
    /// </summary>
    public void Add(Vector2 tile, Vector2 startOffset, Vector2 endOffset,
        float sizeMultiplier = 1f, float pivotT = 0f, float zBias = 0f) {
      scaleListGroup[insideOffset].Add(tile, startOffset, endOffset, sizeMultiplier, pivotT, zBias);
      insideOffset++;
      insideOffset %= 2;
    }
  }

  public class ScaleListGroupPool {
    private List<ScaleListGroup> pairs = new List<ScaleListGroup>();
    public ScaleListGroupPool(ScaleListGroup pair1, ScaleListGroup pair2) {
      pairs.Add(pair1);
      pairs.Add(pair2);
    }
    
    public int nextPairIndex = 0;
    /// <summary>
    /// Hands out this pool's two groups in turn.
    /// </summary>
    public ScaleListGroup NextGroup() {
      ScaleListGroup ret = pairs[nextPairIndex];
      nextPairIndex++;
      nextPairIndex %= 2;
      return ret;
    }
  }

  public static ScaleListGroupPool GetPool(int index) {
    // Any index wraps to a pool, so index 3 maps to pool 1. A negative index gives a negative
    // remainder and fails.
    return ScaleListGroupPools[index % ScaleListGroupPools.Count];
  }
  
  /// <summary>
  /// Both counters are reset along with the lists, so each frame starts alternating from the same
  /// list and the material pattern stays steady.
  /// </summary>
  public static void Clear() {
    foreach (ScaleListGroup pair in ScaleListGroups) {
      pair.insideOffset = 0;
    }

    foreach (ScaleListGroupPool pool in ScaleListGroupPools) {
      pool.nextPairIndex = 0;
    }
    foreach (ScaleList scaleList in ScaleLists) {
      scaleList.Clear();
    }
  }
  
  public static void Render() {
    foreach (ScaleList scaleList in ScaleLists) {
      scaleList.Draw();
    }

    // Depth-Normals pass: force the conveyor scale geometry into the scene's
    // DepthNormals RT with a flat (0.5,0.5,1) encoded normal, so it behaves like the
    // flat quads everywhere else in the level (normal-pass screen effects ignore it).
    // Runs once per frame, after every group's meshes have been gathered.
    UpdateDepthNormalsCommandBuffer();
  }

  private static CommandBuffer _depthNormalsCmd;
  private static Camera _depthNormalsCamera;
  /// <summary>
  /// The shader pass index that writes the flat encoded normal.
  /// </summary>
  private const int FlatColorDepthNormalsPass = 2;
  private const int MaxInstancesPerCall = 1023;

  // Scratch buffers for merging every batch into a single CB call per mesh.
  // Allocated once; Clear() keeps capacity so we don't churn the large-object heap.
  private static readonly List<Matrix4x4> _combinedTails = new List<Matrix4x4>(1024);
  private static readonly List<Matrix4x4> _combinedMiddles = new List<Matrix4x4>(1024);
  private static readonly List<Matrix4x4> _combinedTips = new List<Matrix4x4>(1024);
  private static readonly Matrix4x4[] _instanceBuffer = new Matrix4x4[MaxInstancesPerCall];

  private static void UpdateDepthNormalsCommandBuffer() {
    Camera cam = Camera.main;
    if (cam == null) { return; }

    // The buffer is made once and reused. It is cleared and refilled every frame.
    if (_depthNormalsCmd == null) {
      _depthNormalsCmd = new CommandBuffer { name = "Conveyor Scale DepthNormals" };
    }

    // Rebind if the main camera was destroyed and recreated across scene loads,
    // otherwise we'd accumulate duplicate command buffers on both old and new cameras.
    if (_depthNormalsCamera != cam) {
      if (_depthNormalsCamera != null) {
        _depthNormalsCamera.RemoveCommandBuffer(CameraEvent.AfterDepthNormalsTexture, _depthNormalsCmd);
      }
      cam.AddCommandBuffer(CameraEvent.AfterDepthNormalsTexture, _depthNormalsCmd);
      _depthNormalsCamera = cam;
    }

    // Clearing here drops the previous frame's draws, which would otherwise pile up in the buffer.
    _depthNormalsCmd.Clear();

    // One call per mesh type, regardless of how many material batches we have;
    // the first list's material is used for all of them.
    Material depthMat = ScaleLists[0].material;

    _combinedTails.Clear();
    _combinedMiddles.Clear();
    _combinedTips.Clear();
    foreach (ScaleList list in ScaleLists) {
      _combinedTails.AddRange(list.tails);
      _combinedMiddles.AddRange(list.middles);
      _combinedTips.AddRange(list.tips);
    }

    DrawInstancedChunked(_tailMesh, depthMat, _combinedTails);
    DrawInstancedChunked(_bodyMesh, depthMat, _combinedMiddles);
    DrawInstancedChunked(_tipMesh, depthMat, _combinedTips);
  }

  // DrawMeshInstanced caps at 1023 instances per call — split manually if ever exceeded.
  private static void DrawInstancedChunked(Mesh mesh, Material mat, List<Matrix4x4> matrices) {
    // With 2500 matrices this issues calls of 1023, 1023 and 454.
    for (int offset = 0; offset < matrices.Count; offset += MaxInstancesPerCall) {
      int count = Mathf.Min(MaxInstancesPerCall, matrices.Count - offset);
      matrices.CopyTo(offset, _instanceBuffer, 0, count);
      _depthNormalsCmd.DrawMeshInstanced(mesh, 0, mat, FlatColorDepthNormalsPass, _instanceBuffer, count);
    }
  }
  
  public class ScaleList {
    public readonly Material material;
    // Preallocated to avoid repeated reallocation as the lists grow
    // during gameplay frames.
    public readonly List<Matrix4x4> tails = new List<Matrix4x4>(256);
    public readonly List<Matrix4x4> middles = new List<Matrix4x4>(256);
    public readonly List<Matrix4x4> tips = new List<Matrix4x4>(256);

    public ScaleList(string materialPath) {
      // The meshes are loaded when the first list is built, because Draw needs them.
      SetupMeshes();
      this.material = Resources.Load<Material>(materialPath);
    }

    // Every scale list loads its own fixed-index material, so the shader's _Color
    // doubles as an index color source. Bound lazily and rebound whenever the
    // outline color table's bake generation changes.
    private readonly MaterialPropertyBlock _indexColorBlock = new MaterialPropertyBlock();
    private int _indexColorGeneration = -1;

    /// <summary>
    /// Returns early when the generation is unchanged. If no index colour is found, the generation
    /// stays unchanged so the lookup is tried again next frame.
    /// </summary>
    private void EnsureIndexColor() {
      if (_indexColorGeneration == OutlineColorTableBinder.BakeGeneration) { return; }
      if (!material.HasProperty("_Color")) { return; }

      if (OutlineColorTableBinder.TryGetIndexColor(material.GetColor("_Color"), out Color pure)) {
        _indexColorBlock.SetColor("_Color", pure);
        _indexColorGeneration = OutlineColorTableBinder.BakeGeneration;
      }
    }

    public void Clear() {
      tails.Clear();
      middles.Clear();
      tips.Clear();
    }

    public void Draw() {
      EnsureIndexColor();
      Graphics.DrawMeshInstanced(_tailMesh, 0, material, tails, _indexColorBlock);
      Graphics.DrawMeshInstanced(_bodyMesh, 0, material, middles, _indexColorBlock);
      Graphics.DrawMeshInstanced(_tipMesh, 0, material, tips, _indexColorBlock);
    }

    public void Add(Vector2 tile, Vector2 startOffset, Vector2 endOffset,
        float sizeMultiplier = 1f, float pivotT = 0f, float zBias = 0f) {
      // Skip this scale entirely — used to remove scales below a minimum size.
      if (sizeMultiplier <= 0.0001f) { return; }

      float zValue = -0.3f + zBias;
      // Flips the mesh to face the camera side. It is applied before the in-plane rotation.
      Quaternion flipX = Quaternion.Euler(0, 180f, 0);

      Vector3 tilePos = Utility.GridToWorld(tile);
      Vector3 start = new Vector3(tilePos.x + startOffset.x, tilePos.y + startOffset.y, zValue);
      Vector3 end = new Vector3(tilePos.x + endOffset.x, tilePos.y + endOffset.y, zValue);

      Vector3 segment = end - start;
      float segLength = segment.magnitude;
      // This guard keeps dir from being a division by zero for a segment with no length.
      if (segLength < 0.0001f) { return; }

      Vector3 dir = segment / segLength;
      float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
      Quaternion rotation = Quaternion.Euler(0, 0, angle) * flipX;

      // Pivot for size scaling: we scale each mesh about `pivot` instead of scaling its
      // position and scale independently. Scaling position and scale cumulatively
      // made gaps between consecutive segments grow with sizeMultiplier rather
      // than stay constant. Scaling about a shared pivot preserves each mesh's
      // local spacing exactly, so the segment just gets smaller around that point.
      // pivotT defaults to 0 (the segment start); callers may pass another value,
      // e.g. 0.5 for the midpoint.
      Vector3 pivot = Vector3.Lerp(start, end, pivotT);

      // Factor of 100 on the mesh's import scale.
      Vector3 scaleVec = new Vector3(100f, 100f, 100f);

      tails.Add(Matrix4x4.TRS(
        ShrinkToward(pivot, start, sizeMultiplier),
        rotation, scaleVec * sizeMultiplier));

      tips.Add(Matrix4x4.TRS(
        ShrinkToward(pivot, end, sizeMultiplier),
        rotation, scaleVec * sizeMultiplier));

      // Middle mesh: stretched to fill the segment after the tail (0.2 / 0.8)
      const float tailLength = 0.2f;

      float middleLength = segLength - tailLength;
      if (middleLength <= 0.0001f) { return; } // No body to render — segment is all ends.

      // The body covers 0.8 units at scale 1. For a segment of length 1.0 the middle is 0.8 long,
      // so bodyScale is 1. For length 1.8, bodyScale is 1.6/0.8 = 2.
      float bodyScale = middleLength / (1f    - tailLength);

      // Shifts the body so its far end still reaches the tip once it is stretched. With bodyScale
      // 1 it sits at start plus 0 along the segment.
      Vector3 middlePos = start + dir * (tailLength - tailLength * bodyScale);

      Vector3 middleScaleVec = new Vector3(100f * bodyScale, 100f, 100f);

      middles.Add(Matrix4x4.TRS(
        ShrinkToward(pivot, middlePos, sizeMultiplier),
        rotation, middleScaleVec * sizeMultiplier));
    }

    /// <summary>
    /// With a multiplier of 1 the point is returned unchanged. With 0.5 it moves halfway to the
    /// pivot.
    /// </summary>
    private static Vector3 ShrinkToward(Vector3 pivot, Vector3 point, float sizeMultiplier) {
      return pivot + (point - pivot) * sizeMultiplier;
    }
  }
}
