/*
 * Loads scenes through an intermediate LevelLoader scene. LoadLevel records the requested name in
 * static fields and switches to that scene. The LevelLoader component there then runs a Start
 * coroutine that fades in, waits while pause is set, and loads the requested scene asynchronously
 * with activation held back. It then posts LevelLoaded, fades out and activates the scene. Static
 * fields carry the request across the scene change, and Awake sets pause to true, so something
 * else must clear pause before each wait in Start can finish.
 */
using System.Collections;
using UnityEngine;
using ZalmeLioInternals;
using Signal = ZalmeLio.Hsm.Signal;

public class LevelLoader : MonoBehaviour
{
    private static LevelLoader _instance;

    private static string _levelName = null;
    public static string LevelName
    {
        get
        {
            // A null or empty name falls back to MainMenu; Start empties _levelName once loading
            // begins.
            if (string.IsNullOrEmpty(_levelName))
                return "MainMenu";
            return _levelName;
        }
    }

    public static LevelLoader Instance
    {
        get
        {
            return _instance;
        }

        private set
        {
            _instance = value;
        }
    }

    public static string currentLevelName { get; private set; }

    public static bool IsLoading
    {
        get
        {
            // True only between LoadLevelAsync in Start and the point where Start sets aSync back
            // to null.
            return aSync == null ? false : !aSync.isDone;
        }
    }

    public static void LoadLevel(string levelName)
    {
        // aSync is non-null for the whole async load, so requests made during it are dropped.
        if (aSync != null)
        {
            Debug.LogWarning("Cannot call LoadLevel while a level is already loading.");
            return;
        }
        _levelName = levelName;
        currentLevelName = levelName;
        if (Application.loadedLevelName != "LevelLoader")
            Application.LoadLevel("LevelLoader");
    }


    private static bool _pause;
    public static bool pause
    {
        get
        {
            return _pause;
        } 
        set
        {
            _pause = value;
        }
    }

    public class Signals : Signal
    {
		public static int LevelLoaded = EventSignal.Define("LevelLoaded", 1);
    }

    public GameObject loadingBarOrigin;

    public bool hideProgressBarOnLoad;
    public Camera uiCamera;

    private static AsyncOperation aSync;

    void Awake()
    {
        if (Instance == null)
            Instance = this;
        pause = true;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    IEnumerator Unload()
    {
        yield return Resources.UnloadUnusedAssets();
    }

    IEnumerator Start()
    {
        Time.timeScale = 1;
        CameraFade.BlockCamera(uiCamera, Color.black);
        yield return StartCoroutine(Unload());

        Shader[] shaders = Resources.LoadAll<Shader>("Shaders");
        Debug.Log(shaders.Length);
        Shader.WarmupAllShaders();
        yield return new WaitForSeconds(0.1f);
        float phase = 0;
        yield return CameraFade.FadeCameraIn(uiCamera, Color.black, 0.5f, 1);
        currentLevelName = LevelName;
        while (pause)
        {
            yield return null;
        }
        Screen.sleepTimeout = -1;
        Time.timeScale = 1;
        // If the scene is not yet streamed, phase moves toward the stream progress by at most half
        // a unit per second until it reaches 1.
        if (!Application.CanStreamedLevelBeLoaded(LevelName))
        {
            while (phase < 1)
            {
                yield return null;
                phase = Mathf.MoveTowards(phase, Application.GetStreamProgressForLevel(LevelName), Time.deltaTime / 2);
            }
        }
        while (pause)
        {
            yield return null;
        }
        aSync = Application.LoadLevelAsync(LevelName);
        _levelName = string.Empty;
        // With activation held back, Unity's progress stops at 0.9, which is why the loop below
        // waits only for 0.9.
        aSync.allowSceneActivation = false;
        phase = 0;
        while (phase < 0.9f)
        {
            yield return null;
            phase = Mathf.MoveTowards(phase, aSync.progress, Time.deltaTime);
        }
        Messenger.Post(Signals.LevelLoaded);
        // From 0.9, this last stretch at half a unit per second takes about 0.2 seconds.
        while (phase < 1)
        {
            yield return null;
            phase = Mathf.MoveTowards(phase, 1, Time.deltaTime / 2);
        }
        while (pause)
        {
            yield return null;
        }
        yield return CameraFade.FadeCameraOut(uiCamera, Color.black);
        GA.API.Design.NewEvent("Play:Level:" + currentLevelName);
        PlayerControl.ForceUnlockInput();
        // Clearing aSync after activation lets the next LoadLevel call through.
        aSync.allowSceneActivation = true;
        aSync = null;
        currentLevelName = string.Empty;
    }
}
