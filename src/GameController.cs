using UnityEngine;
using System;
using System.Collections.Generic;

using ZENRITOR;


#if UNITY_IPHONE
#endif

public class GameController : MonoBehaviour
{
  #region Variables

  [SerializeField] Camera _gameCamera;

  [SerializeField] CameraController _cameraFollow;

  [SerializeField] UIController _uiController;

  [SerializeField] GameObject _socialMediaFailPrefab;

  [SerializeField] BeatJubilation _beatJubilation;

  [SerializeField] BananaJubilation _bananaJubilation;

  public LevelCompleteScreen levelCompleteScreen;

  float _startTime;

  bool _collectedBEAT;

  #endregion

  #region Properties

  public static GameController Instance { get; private set; }

  public CameraController cameraFollow
  {
    get { return _cameraFollow; }
  }

  public Camera gameCamera
  {
    get { return _gameCamera; }
  }

  public int CollectedBEATs { get; private set; }

  public int CollectedBananas { get; private set; }

  public int TotalBananas { get; private set; }

  List<PickupItem> items = new List<PickupItem>();

  public List<PickupItem> Items
  {
    get { return items; }
  }

  #endregion

  #region Public Methods

  public void GoToMainMenu()
  {
    GA.API.Design.NewEvent("Quit:Level:" + Application.loadedLevelName);

    LevelLoader.LoadLevel("MainMenu");
  }

  public void ResetLevel()
  {
    GA.API.Design.NewEvent("Reset:Level:" + Application.loadedLevelName);

    LevelLoadFlow.SkipComic = true;
    LevelLoadFlow.SkipMap = true;

    LevelLoader.LoadLevel(Application.loadedLevelName);
  }

  public void Unpause()
  {
    Time.timeScale = 1f;

    _uiController.HidePauseMenu(true);
  }

  public void Pause()
  {
    Time.timeScale = 0.0f;

    _uiController.ShowPauseMenu(true);
  }

  public void NextLevel()
  {
    HideUI();

    GA.API.Design.NewEvent("Complete:Level:" + Application.loadedLevelName);

    int nextLevelIndex = LevelManager.GetNextLevelIndex(Application.loadedLevelName);

    if (nextLevelIndex > 0 )
    {
      ProfileController<Profiles, Profile>.CurrentProfile.UnlockLevel(nextLevelIndex);
    }

    if (nextLevelIndex >= 0)
    {
      ProfileController<Profiles, Profile>.CurrentProfile.nextLevel = nextLevelIndex;
    }

    ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("t_bananas", CollectedBananas);
    ProfileController<Profiles, Profile>.CurrentProfile.bananaCollection.SetMaximum(Application.loadedLevelName, CollectedBananas);
    ProfileController<Profiles, Profile>.CurrentProfile.levelTimes.SetMinimum(Application.loadedLevelName, Time.time - _startTime);
    
    int stars = 1;

    GA.API.Design.NewEvent("Bananas", CollectedBananas);
    if (CollectedBananas == TotalBananas)
    {
      stars++;
    }

    if (CollectedBEATs == 0xF)
    {
      ProfileController<Profiles, Profile>.CurrentProfile.beatCollection.Set(Application.loadedLevelName, CollectedBEATs);
      
      int completedBEATLevels = 0;

      foreach (KeyValuePair<string, int> value in ProfileController<Profiles, Profile>.CurrentProfile.beatCollection.metrics)
      {
        if (value.Value == 0xF)
        {
          completedBEATLevels++;
        }
      }

      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectallbeatblocks]", completedBEATLevels, 25);

      stars++;
    }

    ProfileController<Profiles, Profile>.CurrentProfile.SetStars(Application.loadedLevelName, stars);
    ProfileController<Profiles, Profile>.SaveCurrentProfile();

    if (ProfileController<Profiles, Profile>.CurrentProfile.levelTimes.metrics.Count == 25)
    {
      // Calculate time required to complete every level.

      float time = 9000;

      foreach (KeyValuePair<string, float> newTime in ProfileController<Profiles, Profile>.CurrentProfile.levelTimes.metrics)
      {
        time -= newTime.Value;
      }

      if (time > 0f)
      {
        ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[speedy]", 1f, 1f);
      }
    }

    PlayerControl.LevelComplete();

    nextLevelIndex = LevelManager.GetLevelIndex(Application.loadedLevelName);

    for (int i = 0; i < 25; i++)
    {
      LevelManager.LevelInstance level = LevelManager.GetLevel(i);
      if (ProfileController<Profiles, Profile>.CurrentProfile.stars.Get(level.level, 0) < 3)
      {
        // Unfinished level detected. Stop the checks.

        break;
      }

      switch (i)
      {
        case 0:
          ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[finishfirstlevel]", 1f, 1f);
          break;
        case 4:
          ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[finishlevel5]", 1f, 1f);
          break;
        case 9:
          ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[finishlevel10]", 1f, 1f);
          break;
        case 23:
          ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[unlockalllevels]", 1f, 1f);
          break;
        case 24:
          ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[finishlevelsall]", 1f, 1f);
          break;
      }
    }

    _uiController.Cinematic(false, true, null);

    levelCompleteScreen.gameObject.SetActive(true);

    levelCompleteScreen.Initialize(LevelManager.GetLevelIndex(Application.loadedLevelName), CollectedBEATs, CollectedBananas, TotalBananas, stars);

    PlayerControl.Instance.enabled = false;

  }

  #endregion

  #region Private Methods

  void HideUI()
  {
    _uiController.HideHud(true);
  }

  void ShowUI()
  {
    _uiController.ShowHud(true);
  }

  #endregion

  #region Unity Methods

  void Awake()
  {
    if (Instance == null)
    {
      Instance = this;
    }
  }

  void OnEnable()
  {
    if (Instance == null)
    {
      Instance = this;
    }
  }

  void OnDisable()
  {
    if (Instance == this)
    {
      Instance = null;
    }
  }

  void Start()
  {
    _uiController.HideHud(false);

    CameraFade.FadeCameraIn(_gameCamera, Color.black, 0.1f, 0.25f,
      delegate()
      {
        _startTime = Time.time;

        if (LevelController.Instance == null || !LevelController.Instance.InIntro)
        {
          ShowUI();
        }
      }
    );

    CollectedBEATs = 0;
    CollectedBananas = 0;
    TotalBananas = Pickup.AllPickups.FindAll(p => p.type == PickupItem.Banana).Count;

    int level = LevelManager.GetLevelIndex(Application.loadedLevelName);
    if (level >= 0)
    {
      ProfileController<Profiles, Profile>.CurrentProfile.lastLevel = level;
      ProfileController<Profiles, Profile>.CurrentProfile.nextLevel = level;

      if (ProfileController<Profiles, Profile>.CurrentProfile.IsLevelNew(level))
      {
        ProfileController<Profiles, Profile>.CurrentProfile.ClearNewLevel();
      }
    }

    _uiController.UpdatePickups();

    levelCompleteScreen.gameObject.SetActive(false);

    GA.API.Design.NewEvent("Start:Level:" + Application.loadedLevelName);
  }

  public void InitializeCharacters()
  {
    _uiController.InitializeCharacters();
  }

  public void SetCharacter(JBCharacter character)
  {
    _uiController.UpdateCharacters(character);
  }

  public void Collected(PickupItem item)
  {
    if (item == PickupItem.Banana)
    {
      CollectedBananas++;
      ProfileController<Profiles, Profile>.CurrentProfile.bananaCollection.SetMaximum(Application.loadedLevelName, CollectedBananas);

      if (CollectedBananas == TotalBananas)
      {
        _bananaJubilation.enabled = true;
      }

      float testValue = ProfileController<Profiles, Profile>.CurrentProfile.TotalBananas;
      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectbananas100]", testValue, 100);
      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectbananas250]", testValue, 250);
      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectbananas500]", testValue, 500);
      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectbananas1000]", testValue, 1000);
      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectbananas5000]", testValue, 5000);
      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectbananas10000]", testValue, 10000);

      ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[collectallbananas]", testValue, 2410);
    }
    else if (item == PickupItem.BeatBlock_B ||
             item == PickupItem.BeatBlock_E ||
             item == PickupItem.BeatBlock_A ||
             item == PickupItem.BeatBlock_T)
    {
      _collectedBEAT = true;

      if (!items.Contains(item))
      {
        items.Add(item);

        CollectedBEATs = CollectedBEATs | 1 << (int) item - (int) PickupItem.BeatBlock_B;

        if (CollectedBEATs == 0xF)
        {
          _beatJubilation.enabled = true;
        }
      }
    }

    _uiController.UpdatePickups();
  }

  public void FacebookClicked()
  {
    StartCoroutine(
      FacebookManager.Feed(
        "http://www.game.example/play/", 
        "Jungle Beat",
        "Jungle Beat",
        "Check out this cool game I have been playing!", 
        string.Empty,
        FacebookClickedCallBack));
  }

  public void TwitterClicked()
  {
    string result = TweetSheet.Show("I've been playing this awesome game called Jungle Beat! Check it out at http://www.game.example/play/");
    if (string.Compare(result, "No Service") == 0)
    {
      GameObject newObj = Instantiate(_socialMediaFailPrefab, Vector3.zero, Quaternion.identity) as GameObject;
      newObj.transform.parent = gameObject.GetComponentInChildren<UIRoot>().transform;
      newObj.transform.localPosition = Vector3.zero;
      newObj.transform.localScale = Vector3.one;
    }
  }

  void FacebookClickedCallBack()
  {
    if (FacebookManager.Status < FacebookManager.FacebookStatus.LoggedIn)
    {
      Debug.LogWarning("Should show the fail screen now");
    }
    else
    {
      Debug.Log("Message has been sent.");
    }
  }
  
  void Update()
  {
    if (Input.GetKeyDown(KeyCode.Menu))
    {
      Pause();
    }
  }

  #endregion
}
