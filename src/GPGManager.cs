/*
 * Wraps Google Play Games sign-in, leaderboards, achievements and a single cloud save slot named
 * "autosave" behind a scene singleton. Display methods and the save and load requests do nothing
 * while a login is pending, and start a login instead when the user is signed out. Score and
 * achievement reports are dropped without a login. Save, load and info requests store the caller's
 * handler in a private event, open the slot asynchronously, and the open callback then commits or
 * reads data and finally invokes that stored handler with the result. A non-null handler replaces
 * the previous one, so overlapping requests of the same kind report to the latest caller.
 */
using UnityEngine;
using System;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;


public class GPGManager : MonoBehaviour
{
    /// <summary>
    /// Cached on first access to getInstance. It is not assigned anywhere else in this class.
    /// </summary>
    private static GPGManager instance;

    /// <summary>
    /// Leaderboard and achievement IDs come from the Inspector and are passed to Play Games
    /// unchanged.
    /// </summary>
    [SerializeField]
    string leaderboardRankStage;

    [SerializeField]
    string leaderboardRankTime;

    [SerializeField]
    string leaderboardRankTurn;

    [SerializeField]
    string leaderboardRankLevel;

    [SerializeField]
    string leaderboardRankLink;

    [SerializeField]
    string leaderboardRankCombo;

    /// <summary>
    /// achievement1 to achievement17 are selected by the number passed to OnUnlockAchievement.
    /// </summary>
    [SerializeField]
    string achievement1;

    [SerializeField]
    string achievement2;

    [SerializeField]
    string achievement3;

    [SerializeField]
    string achievement4;

    [SerializeField]
    string achievement5;

    [SerializeField]
    string achievement6;

    [SerializeField]
    string achievement7;

    [SerializeField]
    string achievement8;

    [SerializeField]
    string achievement9;

    [SerializeField]
    string achievement10;

    [SerializeField]
    string achievement11;

    [SerializeField]
    string achievement12;

    [SerializeField]
    string achievement13;

    [SerializeField]
    string achievement14;

    [SerializeField]
    string achievement15;

    [SerializeField]
    string achievement16;

    [SerializeField]
    string achievement17;

    /// <summary>
    /// True from the Authenticate request until its callback runs. While it is set, repeat logins
    /// are refused and most requests return early.
    /// </summary>
    private bool isAuthenticating;
    /// <summary>
    /// Holds the latest capture. Each new capture replaces it.
    /// </summary>
    private Texture2D mScreenImage;

    /// <summary>
    /// Payload for a pending save. It is kept in a field because the open callback does not carry
    /// it, so a second save issued before the first commit overwrites it.
    /// </summary>
    private byte[] saveData;

    private string lastSavedTime;
    /// <summary>
    /// Searches the scene on first use. If no GPGManager exists, FindObjectOfType yields null, so
    /// the search runs again on the next access.
    /// </summary>
    public static GPGManager getInstance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GPGManager)) as GPGManager;
            }
            return instance;
        }
    }


    void Start()
    {
        isAuthenticating = false;
        lastSavedTime = string.Empty;
    }

    public void DestroyManager()
    {
    }

    /// <summary>
    /// Replaces the login listener instead of adding to it. A null argument leaves the current
    /// listener in place.
    /// </summary>
    public void LoginEventConnect(MyLoginEventHandler loginEvent)
    {
        if (loginEvent != null)
        {
            loginSucces = loginEvent;
        }
    }

    #region Variables
    public delegate void MyWaitEventHandler();
    public delegate void MySaveEventHandler(string day, string time, bool isSuccess);
    public delegate void MyLoadEventHandler(byte[] data, bool isSuccess);
    public delegate void MyReadInfoEventHandler(string day, string time, bool isSuccess);
    public delegate void MyLoginEventHandler(bool isSuccess);

    /// <summary>
    /// Every event starts with an empty delegate, so it can be invoked without a null check even
    /// when no caller has registered.
    /// </summary>
    private event MyWaitEventHandler wait = delegate
    {
    };
    private event MySaveEventHandler save = delegate
    {
    };
    private event MyLoadEventHandler load = delegate
    {
    };
    private event MyReadInfoEventHandler readInfo = delegate
    {
    };
    private event MyLoginEventHandler loginSucces = delegate
    {
    };

    public bool IsAuthenticating
    {
        get
        {
            return isAuthenticating;
        }
    }

    /// <summary>
    /// Reads Social.localUser, which is the Play Games user once Activate has run in
    /// LoginGooglePlayGames.
    /// </summary>
    public bool Authenticated
    {
        get
        {
            return Social.localUser.authenticated;
        }
    }
    #endregion

    #region login
    /// <summary>
    /// Starts sign-in unless the user is already signed in or a login is pending. EnableSavedGames
    /// is needed for the SavedGame calls below, and InitializeInstance and Activate must run before
    /// Authenticate.
    /// </summary>
    public void LoginGooglePlayGames()
    {
        if (Authenticated || isAuthenticating)
        {
            Debug.LogWarning("Ignoring repeated call to Authenticate().");
            return;
        }

        PlayGamesPlatform.DebugLogEnabled = false;

        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
        .EnableSavedGames()
        .Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        // Set before Authenticate so that calls made while the request is in flight return early.
        isAuthenticating = true;

        Social.localUser.Authenticate((bool success) =>
        {
            // Cleared before the listener runs, so the listener can immediately call methods that
            // check this flag.
            isAuthenticating = false;

            loginSucces(success);
            if (success)
            {
                Debug.Log("Login successful!");
            }
            else
            {
                Debug.LogWarning("Failed to sign in with Google Play Games.");
            }
        });
    }

    /// <summary>
    /// Only signs out on the platform. The login flag and any stored handlers are left as they are.
    /// </summary>
    public void LogoutGooglePlayGames()
    {
        PlayGamesPlatform.Instance.SignOut();
    }
    #endregion


    #region LeaderBoard
    /// <summary>
    /// Every Show method follows the same gating. Nothing happens while a login is pending. When
    /// signed out, a login starts and the UI is not shown, so the caller must ask again after
    /// sign-in. Only after those checks is the UI opened. This one shows the list of all
    /// leaderboards.
    /// </summary>
    public void ShowLeaderBoard()
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI();
    }

    /// <summary>
    /// Opens only the leaderboard whose ID is in leaderboardRankTime.
    /// </summary>
    public void ShowLeaderBoardRankTime()
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardRankTime);
    }

    public void ShowLeaderBoardRankTurn()
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardRankTurn);
    }
    public void ShowLeaderBoardRankLevel()
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardRankLevel);
    }
    public void ShowLeaderBoardRankLink()
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardRankLink);
    }
    public void ShowLeaderBoardRankCombo()
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardRankCombo);
    }

    /// <summary>
    /// Score reports never trigger a login. When signed out or while a login is pending, the score
    /// is dropped. The success result from Play Games is ignored.
    /// </summary>
    public void AddScoreToLeaderBoardRankStage(long score)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            return;
        }

        PlayGamesPlatform.Instance.ReportScore(
            score,
            leaderboardRankStage,
            (bool success) =>
            {

            }
            );
    }

    public void AddScoreToLeaderBoardRankTime(long score)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            return;
        }

        PlayGamesPlatform.Instance.ReportScore(
            score,
            leaderboardRankTime,
            (bool success) =>
            {

            }
            );
    }

    public void AddScoreToLeaderBoardRankTurn(long score)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            return;
        }

        PlayGamesPlatform.Instance.ReportScore(
            score,
            leaderboardRankTurn,
            (bool success) =>
            {

            }
            );
    }

    /// <summary>
    /// The int level is widened to long for ReportScore, so every int value passes unchanged.
    /// </summary>
    public void AddLevelToLeaderBoardRankLevel(int level)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            return;
        }

        PlayGamesPlatform.Instance.ReportScore(
            level,
            leaderboardRankLevel,
            (bool success) =>
            {

            }
            );
    }

    public void AddLevelToLeaderBoardRankLink(long score)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            return;
        }

        PlayGamesPlatform.Instance.ReportScore(
            score,
            leaderboardRankLink,
            (bool success) =>
            {

            }
            );
    }

    public void AddLevelToLeaderBoardRankCombo(long score)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            return;
        }

        PlayGamesPlatform.Instance.ReportScore(
            score,
            leaderboardRankCombo,
            (bool success) =>
            {

            }
            );
    }
    #endregion

    #region Achievement
    /// <summary>
    /// Unlocks one achievement by reporting progress 100.0. num 1 maps to achievement1, and so on
    /// up to 17. Any other value matches no case and does nothing. Nothing is sent when signed out.
    /// </summary>
    public void OnUnlockAchievement(int num)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            return;
        }

        switch (num)
        {
            case 1:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement1,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 2:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement2,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 3:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement3,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 4:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement4,
                    100.0,
                    (bool success) =>
                    {
                    }
                    ); 
                break;

            case 5:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement5,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 6:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement6,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 7:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement7,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 8:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement8,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 9:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement9,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 10:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement10,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 11:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement11,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 12:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement12,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 13:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement13,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 14:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement14,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 15:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement15,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 16:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement16,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;

            case 17:
                PlayGamesPlatform.Instance.ReportProgress(
                    achievement17,
                    100.0,
                    (bool success) =>
                    {
                    }
                    );
                break;
        }
    }

    /// <summary>
    /// Uses the same gating as the Show leaderboard methods: ignored while a login is pending,
    /// starts a login when signed out, and opens the achievements UI otherwise.
    /// </summary>
    public void ShowAchievements()
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        PlayGamesPlatform.Instance.ShowAchievementsUI();
    }
    #endregion

    #region Saved Game
    /// <summary>
    /// When signed out, this only starts a login and the data is not kept, so the caller must save
    /// again after sign-in. Otherwise it stores the handlers and data and opens the slot.
    /// Completion arrives later through SavedGameOpenedToAutoSave, then SavedGameWritten, then
    /// save.
    /// </summary>
    public void BackgroundSaveState(byte[] data, MySaveEventHandler handler, MyWaitEventHandler waitEvent)
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        if (handler != null)
        {
            save = new MySaveEventHandler(handler);
        }
        if (waitEvent != null)
        {
            wait = new MyWaitEventHandler(waitEvent);
        }

        this.saveData = data;

        // All three request types open the same slot, "autosave". UseUnmerged is the conflict
        // strategy, applied automatically by Play Games.
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
         "autosave",
         DataSource.ReadCacheOrNetwork,
         ConflictResolutionStrategy.UseUnmerged, SavedGameOpenedToAutoSave);

        // Invoked as soon as the open request has been issued, not when the save finishes.
        wait();
    }

    /// <summary>
    /// Unlike the save and load requests, this never starts a login. When signed out or while a
    /// login is pending, it returns without calling the handler.
    /// </summary>
    public void LoadLastSavedTime(MyReadInfoEventHandler handler)
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            return;
        }

        if (handler != null)
        {
            readInfo = new MyReadInfoEventHandler(handler);
        }

        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
             "autosave",
             DataSource.ReadCacheOrNetwork,
             ConflictResolutionStrategy.UseUnmerged, SavedGameOpenedToReadInfo);
    }

    /// <summary>
    /// The load counterpart of BackgroundSaveState. It uses the same login gating and calls wait
    /// the same way. The data reaches the handler through SavedGameOpenedToAutoLoad and then
    /// SavedGameLoadedAuto.
    /// </summary>
    public void BackgroundLoadState(MyLoadEventHandler handler, MyWaitEventHandler waitEvent)
    {
        if (isAuthenticating)
        {
            return;
        }

        if (!this.Authenticated)
        {
            LoginGooglePlayGames();
            return;
        }

        if (waitEvent != null)
        {
            wait = new MyWaitEventHandler(waitEvent);
        }

        if (handler != null)
        {
            load = new MyLoadEventHandler(handler);
        }

        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
          "autosave",
          DataSource.ReadCacheOrNetwork,
          ConflictResolutionStrategy.UseUnmerged, SavedGameOpenedToAutoLoad);

        wait();
    }

    /// <summary>
    /// Checks sign-in again because the state may have changed while the open was in flight. Any
    /// failure reports empty date and time strings with false. On success, saveData is written with
    /// the description "autosave", and SavedGameWritten reports the outcome.
    /// </summary>
    private void SavedGameOpenedToAutoSave(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            save(string.Empty, string.Empty, false);
            return;
        }

        if (status == SavedGameRequestStatus.Success)
        {
            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();

            builder = builder.WithUpdatedDescription("autosave");

            SavedGameMetadataUpdate updatedMetadata = builder.Build();

            PlayGamesPlatform.Instance.SavedGame.CommitUpdate(game, updatedMetadata, saveData, SavedGameWritten);
        }
        else
        {
            save(string.Empty, string.Empty, false);
        }
    }

    private void SavedGameOpenedToReadInfo(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            readInfo(string.Empty, string.Empty, false);
            return;
        }

        if (status == SavedGameRequestStatus.Success)
        {
            // The local offset from UTC is taken from the current clock and added to the stored
            // timestamp, which is treated as UTC. For example, with a +9 hour offset, 03:30
            // becomes 12:30. The date is formatted as a four-digit year and two-digit month and
            // day joined by hyphens, and the time as 24-hour HH:mm, so 9:05 gives "09:05".
            TimeSpan diff = DateTime.Now - DateTime.UtcNow;
            DateTime time = game.LastModifiedTimestamp.Add(diff);

            readInfo(String.Format("{0:d4}-{1:d2}-{2:d2}", time.Year, time.Month, time.Day),
                     String.Format("{0:d2}:{1:d2}", time.Hour, time.Minute), true);
        }
        else
        {
            readInfo(string.Empty, string.Empty, false);
        }
    }

    /// <summary>
    /// On a successful open, the slot's bytes are read and passed on by SavedGameLoadedAuto. On
    /// failure or when signed out, the handler gets null and false.
    /// </summary>
    private void SavedGameOpenedToAutoLoad(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (!this.Authenticated || isAuthenticating)
        {
            load(null, false);
            return;
        }

        if (status == SavedGameRequestStatus.Success)
        {
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, SavedGameLoadedAuto);
        }
        else
        {
            load(null, false);
        }
    }

    #region screenShot
    /// <summary>
    /// ReadPixels copies the whole screen from the active render target, so the result depends on
    /// when in the frame this is called. Apply uploads the pixels to the texture. The previous
    /// texture is destroyed first so that repeated captures do not pile up.
    /// </summary>
    public void CaptureScreenshot()
    {
        if (mScreenImage)
        {
            Destroy(mScreenImage);
        }
        mScreenImage = new Texture2D(Screen.width, Screen.height);
        mScreenImage.ReadPixels(
            new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        mScreenImage.Apply();
    }

    /// <summary>
    /// A success report needs both a Success status and non-null metadata. The date and time are
    /// built the same way as in SavedGameOpenedToReadInfo, so the third argument is always true in
    /// that branch.
    /// </summary>
    public void SavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success && game != null)
        {
            TimeSpan diff = DateTime.Now - DateTime.UtcNow;
            DateTime time = game.LastModifiedTimestamp.Add(diff);

            save(String.Format("{0:d4}-{1:d2}-{2:d2}", time.Year, time.Month, time.Day),
                 String.Format("{0:d2}:{1:d2}", time.Hour, time.Minute), status == SavedGameRequestStatus.Success);
        }
        else
        {
            save(string.Empty, string.Empty, false);
        }
    }
    #endregion

    /// <summary>
    /// The data is passed through even when the status is not Success, so the handler must check
    /// the flag before using it.
    /// </summary>
    public void SavedGameLoaded(SavedGameRequestStatus status, byte[] data)
    {
        load(data, status == SavedGameRequestStatus.Success);
    }

    /// <summary>
    /// Target of ReadBinaryData in SavedGameOpenedToAutoLoad. Its body matches SavedGameLoaded.
    /// </summary>
    public void SavedGameLoadedAuto(SavedGameRequestStatus status, byte[] data)
    {
        load(data, status == SavedGameRequestStatus.Success);
    }

    #endregion

}
