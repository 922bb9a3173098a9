/*
 * Holds an inspector-editable list of key and sprite pairs, which Awake copies into a dictionary;
 * if a key repeats, the later sprite wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetClip : MonoBehaviour {
  public List<StringObjectPair> Blackboard = new List<StringObjectPair>();
  public Dictionary<string, Sprite> blackboardDict;
  
  
  private void Awake() {
    blackboardDict = new Dictionary<string, Sprite>();
    foreach (var pair in Blackboard) {
      blackboardDict[pair.key] = pair.value;
    }
  }
}

[System.Serializable]
public class StringObjectPair {
  public string key;
  public Sprite value;
}
