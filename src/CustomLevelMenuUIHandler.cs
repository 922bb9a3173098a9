using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using UnityEngine.UI;


/// <summary>
/// Lists local and workshop levels. Buttons are added as level paths arrive, and missing thumbnails
/// are captured one at a time by a single coroutine.
/// </summary>
public class CustomLevelMenuUIHandler : MonoBehaviour
{
    [SerializeField]
    public GameObject levelButtonPrefab;

    [SerializeField]
    public GameObject localLevelButtonHolder;
    [SerializeField]
    public GameObject downloadedLevelButtonHolder;

    [SerializeField]
    public GameObject NewLevelNameField;
    [SerializeField]
    public UploadCustomLevelPopUp Popup;

    private UIConstructor uIConstructor;
    private LevelFolderGetter levelFolderGetter;

    // Thumbnail generation happens here, after button creation, instead of
    // inside UIConstructor/CreateButton. Queued and run one at a time.
    private readonly Queue<CustomLevelUISection> pendingThumbnails = new Queue<CustomLevelUISection>();
    /// <summary>
    /// True while ProcessThumbnailQueue is running. It is cleared only once the queue is empty, so
    /// a later enqueue starts a new coroutine instead of a second parallel one.
    /// </summary>
    private bool generatingThumbnails;

    // Start is called before the first frame update
    void Start()
    {
        uIConstructor = new UIConstructor(levelButtonPrefab, Popup, localLevelButtonHolder, downloadedLevelButtonHolder);
        levelFolderGetter = new LevelFolderGetter();
        Popup.Deactivate();
        foreach (string folderPath in levelFolderGetter.GetLocalLevelPaths())
        {
            CreateButtonAndQueueThumbnail(folderPath, UIConstructor.ButtonType.LocalLevel);
        }

        // Workshop levels that still need downloading arrive later through a Steam callback, so
        // their buttons can appear after Start has returned.
        levelFolderGetter.callCallbackWithDownloadedLevels(OnDownloadedLevelFound);
    }

    void OnDownloadedLevelFound(string levelPath)
    {
        CreateButtonAndQueueThumbnail(levelPath, UIConstructor.ButtonType.DownloadedLevel);
    }

    /// <summary>
    /// A null section means there is no holder for the type or no readable level.json in the
    /// folder, so nothing is queued.
    /// </summary>
    void CreateButtonAndQueueThumbnail(string folderPath, UIConstructor.ButtonType buttonType)
    {
        CustomLevelUISection section = uIConstructor.CreateButton(folderPath, buttonType);
        if (section == null)
            return;

        // If an image already exists, there is nothing to generate.
        if (File.Exists(Utility.GetLevelImagePath(section.myPath)))
            return;

        pendingThumbnails.Enqueue(section);
        // The running coroutine also drains items enqueued while it waits on a capture, which
        // keeps captures strictly sequential.
        if (!generatingThumbnails)
            StartCoroutine(ProcessThumbnailQueue());
    }

    System.Collections.IEnumerator ProcessThumbnailQueue()
    {
        generatingThumbnails = true;
        while (pendingThumbnails.Count > 0)
        {
            CustomLevelUISection section = pendingThumbnails.Dequeue();
            if (section == null) // destroyed since being queued — skip
                continue;

            yield return LevelThumbnailBatchGenerator.CaptureOne(section.myName, section.myPath);

            // Re-point the already-displayed button at the fresh image, if the
            // section still exists once the capture finishes.
            if (section != null)
                section.RefreshThumbnail();
        }
        generatingThumbnails = false;
    }

    public void onCreateNewLevelPressed()
    {
        string LevelName = NewLevelNameField.GetComponent<InputField>().text;
        // The folder name is the frame count. Frame 1234 gives ".../1234"; if that exists,
        // suffixes are appended from the same base: "12340", then "12341", and so on.
        string time = Time.frameCount.ToString();
        string folderPath = Utility.GetCreatedLevelsFolderPath() + "/" + time;

        // This runs before anything touches disk, so an empty name leaves no folder behind. A
        // whitespace-only name still passes.
        if (LevelName == "")
        {
            Debug.LogError("Level name cannot be empty");
            return;
        }

        string baseFolderPath = folderPath;
        int i = 0;
        while (Directory.Exists(folderPath))
        {
            folderPath = baseFolderPath + i.ToString();
            i++;
        }

        Directory.CreateDirectory(folderPath);

        LevelInfo.LevelBlueprint blueprint = LevelEditor.GenerateEmptyLevelBlueprint();
        blueprint.name = LevelName;
        string path = folderPath + "/level.json";

        File.WriteAllText(path, blueprint.Serialize());

        // Static state read by the LevelEditor scene, so it must be set before LoadScene.
        LevelEditor.LevelEditorInfo.currentLevelBlueprint = blueprint;
        LevelEditor.LevelEditorInfo.currentName = LevelName;
        LevelEditor.LevelEditorInfo.currentPath = path;
        LevelEditor.LevelEditorInfo.justCreated = true;

        SceneManager.LoadScene("LevelEditor");
    }

    
    public void onBackButtonPressed()
    {
        SceneManager.LoadScene("LevelSelect");
    }

    class LevelFolderGetter
    {
        private Action<string> DownloadLevelCallBack;

        public string[] GetLocalLevelPaths()
        {
            string customLevelFolderPath = Utility.GetCreatedLevelsFolderPath();
            if (!Directory.Exists(customLevelFolderPath))
            {
                Directory.CreateDirectory(customLevelFolderPath);
            }
            // Every top-level subfolder counts as a candidate level; ones without level.json are
            // dropped in CreateButton. Creating the root first keeps a first run from failing on a
            // missing directory.
            return Directory.GetDirectories(customLevelFolderPath, "*.*", SearchOption.TopDirectoryOnly);
        }

        

        public void callCallbackWithDownloadedLevels(Action<string> callBackFunction)
        {
            // Without Steam, only local levels are listed.
            if (!SteamManager.Initialized)
            {
                return;
            }

            uint itemCount = SteamUGC.GetNumSubscribedItems(false);
            if (itemCount == 0) return;

            this.DownloadLevelCallBack = callBackFunction;
            PublishedFileId_t[] steamIDs = new PublishedFileId_t[itemCount];
            uint numItems = SteamUGC.GetSubscribedItems(steamIDs, itemCount, false);

            // The count returned by GetSubscribedItems is used, since it can be smaller than the
            // array.
            for (ulong i = 0; i < numItems; i++)
            {
                FindLevelById(steamIDs[i]);
            }
        }

        /// <summary>
        /// Holds the callback object so it stays registered while downloads are pending. One is
        /// added for all the items that need downloading, since each one receives every result.
        /// </summary>
        private List<Callback<DownloadItemResult_t>> m_DownloadItemResults = new List<Callback<DownloadItemResult_t>>();


        //Finds the level in the downloaded items corresponding to the ID, then callsback the original requester with the path to the level. 
        private void FindLevelById(PublishedFileId_t id)
        {
            uint itemState = SteamUGC.GetItemState(id);
            bool isSubscribed = (itemState & (uint)EItemState.k_EItemStateSubscribed) != 0;
            bool isInstalled = (itemState & (uint)EItemState.k_EItemStateInstalled) != 0;

            // Items that are no longer subscribed produce no button.
            if (!isSubscribed)
            {
                return;
            }

            if (!isInstalled)
            {
                if (m_DownloadItemResults.Count == 0)
                    m_DownloadItemResults.Add(Callback<DownloadItemResult_t>.Create(OnDownloadItemResult));
                SteamUGC.DownloadItem(id, true);

                //The level path is delivered from "OnDownloadItemResult" once the download completes.
            }
            else
            {
                string path = GetDownloadedLevelPathWithID(id);
                if (path == null) return;
                //Didn't have to download again, we can go ahead and callback with the level path. 
                this.DownloadLevelCallBack.Invoke(path);
            }
        }

        void OnDownloadItemResult(DownloadItemResult_t result)
        {
            // A failed download adds no button and logs nothing.
            if (result.m_eResult != EResult.k_EResultOK)
            {
                return;
            }
          
            PublishedFileId_t id = result.m_nPublishedFileId;
            string downloadedLevelPath = GetDownloadedLevelPathWithID(id);
            if (downloadedLevelPath == null) return;

            this.DownloadLevelCallBack.Invoke(downloadedLevelPath);
        }

        string GetDownloadedLevelPathWithID(PublishedFileId_t id)
        {
            // 1024 is the size limit for the returned folder path.
            bool result = SteamUGC.GetItemInstallInfo(id, out _, out string path, 1024u, out _);
            if (!result)
            {
                Debug.Log("could not find workshop item. path: " + path);
                return null;
            }
            return path;
        }
    }

    class UIConstructor
    {
        GameObject levelButtonPrefab;
        UploadCustomLevelPopUp Popup;
        GameObject localLevelButtonHolder, downloadLevelButtonHolder;


        public UIConstructor(GameObject _levelButtonPrefab, UploadCustomLevelPopUp _Popup, GameObject _localLevelButtonHolder, GameObject _downloadLevelButtonHolder)
        {
            this.levelButtonPrefab = _levelButtonPrefab;
            this.Popup = _Popup;
            this.localLevelButtonHolder = _localLevelButtonHolder;
            this.downloadLevelButtonHolder = _downloadLevelButtonHolder;
        }


        public enum ButtonType
        {
            LocalLevel,
            DownloadedLevel,
        }
        /// <summary>
        /// Instantiates a button under the holder for the given type and configures it from the
        /// folder's level.json. Returns null, creating nothing, when either is missing or the
        /// level.json is empty or malformed.
        /// </summary>
        public CustomLevelUISection CreateButton(string folderPath, ButtonType buttonType)
        {

            Transform instantiatedAt;
            switch (buttonType)
            {
                case ButtonType.LocalLevel:
                    instantiatedAt = this.localLevelButtonHolder.transform;
                    break;
                case ButtonType.DownloadedLevel:
                    instantiatedAt = this.downloadLevelButtonHolder.transform;
                    break;
                default:
                    instantiatedAt = null;
                    break;
            }

            if (instantiatedAt == null)
                return null;

            //clean up the path and find the level.json
            string cleanPath = folderPath.Replace('\\', '/');
            string levelDataPath = cleanPath + "/level.json";

            //if the levelpath does not have a levelData, return with nothing
            if (!File.Exists(levelDataPath))
                return null;


            //Deserialize the json to get the name of the level; an empty or malformed one gives no button
            LevelInfo.LevelBlueprint blueprint;
            try
            {
                blueprint = JsonConvert.DeserializeObject<LevelInfo.LevelBlueprint>(File.ReadAllText(levelDataPath));
            }
            catch (JsonException)
            {
                return null;
            }
            if (blueprint == null)
                return null;

            //instantiate button as per normal
            GameObject instantiatedButton = GameObject.Instantiate(levelButtonPrefab, Vector3.zero, Quaternion.identity);
            // Passing false keeps the prefab's local layout instead of its world position.
            instantiatedButton.transform.SetParent(instantiatedAt, false);

            string levelName = blueprint.name;
            // Unnamed levels still get a label on their button.
            if (levelName == null) levelName = "no name";


            //here, we should configure the button's data based on the level path and information.
            CustomLevelUISection helper = instantiatedButton.GetComponent<CustomLevelUISection>();
            helper.config(levelName, levelDataPath, cleanPath, Popup);

            return helper;
        }

    }
}
