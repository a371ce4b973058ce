// Stand-in for the Google Play Games plug-in for Unity (0.9.x API): sign-in always succeeds; scores, achievements
// and saved games are kept in memory (saved games for the whole process). Callbacks run at once. Not the plug-in.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;
        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        private readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        private readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        private readonly SavedGameClient savedGame = new SavedGameClient();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();

        /// <summary>
        /// The configuration is ignored here, unlike the plug-in, which applies its options (such
        /// as saved-game support) to the client it builds.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            instance ??= new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        public ISavedGameClient SavedGame => savedGame;

        public void SignOut()
        {
            user.authenticated = false;
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated) { callback?.Invoke(false); return; }
            if (!scores.TryGetValue(board, out long best) || score > best) scores[board] = score;
            callback?.Invoke(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!user.authenticated) { callback?.Invoke(false); return; }
            this.progress[achievementID] = progress;
            callback?.Invoke(true);
        }

        public void ShowLeaderboardUI() => ShowLeaderboardUI(null);

        // As in the plug-in, a null board shows all boards.
        public void ShowLeaderboardUI(string board)
        {
            // Scores go to the log instead of to the plug-in's native leaderboard screen.
            if (board != null)
            {
                Debug.Log(scores.TryGetValue(board, out long score)
                    ? "GPGS leaderboard " + board + ": " + score
                    : "GPGS leaderboard " + board + ": no score");
                return;
            }
            if (scores.Count == 0) Debug.Log("GPGS leaderboards: no scores");
            foreach (var pair in scores) Debug.Log("GPGS leaderboard " + pair.Key + ": " + pair.Value);
        }

        /// <summary>
        /// Progress goes to the log instead of to the plug-in's native achievements screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            if (progress.Count == 0) Debug.Log("GPGS achievements: none");
            foreach (var pair in progress) Debug.Log("GPGS achievement " + pair.Key + ": " + pair.Value + "%");
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork
    }

    // Holds nothing here: the stand-in has no options to set.
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() => this;

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success = 1
    }

    public enum ConflictResolutionStrategy
    {
        UseUnmerged
    }

    public interface ISavedGameMetadata
    {
        DateTime LastModifiedTimestamp { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        private SavedGameMetadataUpdate(Builder builder)
        {
            UpdatedDescription = builder.description;
        }

        public string UpdatedDescription { get; }

        public struct Builder
        {
            internal string description;

            public Builder WithUpdatedDescription(string description)
            {
                this.description = description;
                return this;
            }

            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate(this);
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source,
            ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }

    // A saved game as this stand-in keeps it.
    internal class SavedGameMetadata : ISavedGameMetadata
    {
        public string Filename;
        public string Description = "";
        public byte[] Data = new byte[0];
        // UTC, as the plug-in reports it (GPGManager adds the local offset).
        public DateTime LastModifiedTimestamp { get; set; } = DateTime.UtcNow;
    }

    internal class SavedGameClient : ISavedGameClient
    {
        private static readonly Dictionary<string, SavedGameMetadata> games = new Dictionary<string, SavedGameMetadata>();

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source,
            ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!games.TryGetValue(filename, out SavedGameMetadata game))
                games[filename] = game = new SavedGameMetadata { Filename = filename };
            callback(SavedGameRequestStatus.Success, game);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            var game = (SavedGameMetadata)metadata;
            if (updateForMetadata.UpdatedDescription != null) game.Description = updateForMetadata.UpdatedDescription;
            game.Data = updatedBinaryData == null ? new byte[0] : (byte[])updatedBinaryData.Clone();
            game.LastModifiedTimestamp = DateTime.UtcNow;
            callback(SavedGameRequestStatus.Success, game);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            var game = (SavedGameMetadata)metadata;
            completedCallback(SavedGameRequestStatus.Success, (byte[])game.Data.Clone());
        }
    }
}
