using UnityEngine;

/// <summary>
/// The pop-up of the custom level menu. The menu hides it when it opens.
/// </summary>
public class UploadCustomLevelPopUp : MonoBehaviour
{
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
