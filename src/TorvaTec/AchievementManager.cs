/*
 * Keeps a table of achievement rules loaded from the Data/AchievementData text resource and links
 * it to the Unity Social API and Google Play Games. Awake builds the table;
 * LoadAllAchievementsFromService then fetches progress, and unlock, increment and reveal calls go
 * through only after that callback reports success. CheckForAchievements matches table entries
 * against the current game state and player data. UnlockAchievement reports the match, drops it
 * from the table and records it in the player's saved data, so RemoveSavedAchievements can drop it
 * from later tables. Every service call first returns quietly when the device has no network or
 * the local user is not signed in.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.SocialPlatforms;

using CodeStage.AntiCheat.ObscuredTypes;
using GarneRa.FSM;
using TorvaTec.Story;
using TorvaTec.UI;

namespace TorvaTec
{
    public class AchievementManager : MonoBehaviour
    {
        #region public constants
        /// <summary>
        /// These ids are matched against the Id column of the data table, so
        /// RemoveAchievementTrigger and IncrementAchievement find entries only when the two agree.
        /// </summary>
        public const string ACHIEVEMENT_A_GOOD_START_ID  = "YOUR_ACHIEVEMENT_ID_A_GOOD_START";
        public const string ACHIEVEMENT_NEOWARS_WIZARD_ID = "YOUR_ACHIEVEMENT_ID_WIZARD";
        public const string LEADERBOARD_NAME              = "leaderboard_medals";
        public const string LEADERBOARD_ID                = "YOUR_LEADERBOARD_ID";
        public const string ACHIEVEMENT_INDIEGAME_SUPPORTER_BRONZE_ID = "YOUR_ACHIEVEMENT_ID_SUPPORTER_BRONZE";
        public const string ACHIEVEMENT_INDIEGAME_SUPPORTER_SILVER_ID = "YOUR_ACHIEVEMENT_ID_SUPPORTER_SILVER";
        public const string ACHIEVEMENT_INDIEGAME_SUPPORTER_GOLD_ID   = "YOUR_ACHIEVEMENT_ID_SUPPORTER_GOLD";
        public const string ACHIEVEMENT_LEFTHANDED_ID = "YOUR_ACHIEVEMENT_ID_LEFTHANDED";
        #endregion

        /// <summary>
        /// Cached by the Instance getter after the first scene search.
        /// </summary>
        private static AchievementManager m_instance;

        #region public properties
        /// <summary>
        /// Set true only when the Google Play load callback receives a non-null array; Unlock,
        /// Increment and Reveal do nothing while it is false.
        /// </summary>
        public bool AchievementLoaded { get; private set; }

        /// <summary>
        /// Rebuilt from the resource by LoadAchievements; entries are removed once unlocked or
        /// found in the saved data.
        /// </summary>
        public List<AchievementData> AchievementList;

        public static AchievementManager Instance
        {
            get
            {
                // FindObjectOfType returns null when no AchievementManager is in the scene, and in
                // that case the search runs again on every access.
                return (m_instance != null) ? m_instance
                                            : m_instance = GameObject.FindObjectOfType<AchievementManager>();
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Drops table entries whose Id matches a saved achievement; at most one entry per saved
        /// id.
        /// </summary>
        public void RemoveSavedAchievements()
        {
            HashSet<ObscuredString> savedAchievements = Game.Instance.Player.PersistentData.Achievements;

            // Removing inside the inner loop is allowed because the flag ends that loop at once,
            // before any shifted index is read.
            foreach (string achievement in savedAchievements)
            {
                bool achievementFound = false;

                for (int i = 0; !achievementFound && (i < AchievementList.Count); i++)
                {
                    AchievementData data = AchievementList[i];

                    if (data.Id == achievement)
                    {
                        achievementFound = true;
                        AchievementList.Remove(data);
                    }
                }
            }
        }

        public void RemoveAchievementTrigger(string _id)
        {
            foreach (AchievementData data in AchievementList)
            {
                if (data.Id != _id)
                {
                    continue;
                }

                // The break must follow Remove, since resuming a foreach over a List after
                // changing it throws InvalidOperationException; only the first entry with the id
                // is removed.
                AchievementList.Remove(data);
                break;
            }
        }

        /// <summary>
        /// Returns the first entry, in table order, whose State equals the current FSM state name
        /// and whose triggers both hold, or null when none match; the match stays in the list until
        /// UnlockAchievement removes it.
        /// </summary>
        public AchievementData CheckForAchievements()
        {
            FSM fsm = Game.Instance.GameFsm;
            PersistentPlayerData playerData = Game.Instance.Player.PersistentData;
            string stateName = fsm.GetStateName();

            foreach (AchievementData data in AchievementList)
            {
                // An unknown Trigger1 name leaves trigger1 false, so that entry never fires, while
                // an unknown or empty Trigger2 leaves trigger2 true and adds no condition.
                bool trigger1 = false;
                bool trigger2 = true;

                if (data.State != stateName)
                {
                    continue;
                }

                switch (data.Trigger1)
                {
                    case "Stars": trigger1 = (int)playerData.NumStarsEarned >= data.TriggerValue1; break;
                    case "Planet": trigger1 = (int)playerData.FinishedPlanets >= data.TriggerValue1; break;
                    case "Prime": trigger1 = (int)playerData.FinishedPrimePlanets >= data.TriggerValue1; break;
                    // For example, a PlayTime of 7200 divided by 3600 gives 2, which meets a
                    // TriggerValue1 of 2.
                    case "Playtime": trigger1 = ((float)playerData.PlayTime / 3600f) >= data.TriggerValue1; break;
                    // The float cast makes this a float division, and TriggerValue1 is read as a
                    // percent: 30 points of 60 needed gives 0.5, which meets a TriggerValue1 of
                    // 50.
                    case "PaidMode": trigger1 = (float)(int)playerData.PointsForPaidMode / (int)GachaManager.NeededPointsForPaidMode >= data.TriggerValue1 / 100f; break;
					case "LeftHanded": trigger1 = (bool)playerData.LeftHanded; break;
                }

                if (!trigger1)
                {
                    continue;
                }

                switch (data.Trigger2)
                {
                    // GearMode holds only while the planet selection panel is in gear selection
                    // mode.
                    case "GearMode": trigger2 = GameUI.Instance.PlanetSelectionPanel.gameObject.GetComponent<PlanetSelectionPanel>().GearSelectionMode; break;
                }

                if (!trigger2)
                {
                    continue;
                }

                return data;
            }

            return null;
        }

        public void ShowAchievements()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            if (!Social.localUser.authenticated)
            {
                return;
            }

            Social.ShowAchievementsUI();
        }

        public void LoadAllAchievementsFromService()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            // Blocks a second request while one is outstanding; the load callback clears the flag.
            if (m_achievementsLoading)
            {
                return;
            }

            // Cleared before the sign-in check, so a signed-out user leaves AchievementLoaded
            // false, which blocks later unlocks.
            AchievementLoaded = false;

            if (!Social.localUser.authenticated)
            {
                return;
            }

            m_achievementsLoading = true;
            // The result arrives in OnAchievementsLoadedFromGP, which sets AchievementLoaded and
            // the step counts.
            GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievements(OnAchievementsLoadedFromGP);
        }

        public void UnlockAchievement(string _id)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            if (!AchievementLoaded)
            {
                return;
            }

            if (!Social.localUser.authenticated)
            {
                return;
            }

            // Reports 100 percent and ignores the result, then removes the entry so
            // CheckForAchievements cannot return it again, and saves the id so
            // RemoveSavedAchievements can drop it from a rebuilt table.
            Social.ReportProgress(_id, 100.0f, (bool _success) => { });
            RemoveAchievementTrigger(_id);
            Game.Instance.Player.PersistentData.AddAchivementTriggered(_id);
        }

        public void IncrementAchievement(string _id, int _step)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            if (!AchievementLoaded)
            {
                return;
            }

            if (!Social.localUser.authenticated)
            {
                return;
            }

            // Every entry with this id is updated, not only the first.
            foreach (AchievementData data in AchievementList)
            {
                if (data.Id != _id)
                {
                    continue;
                }

                // _step is a target total, not a delta: with CurrentSteps 10 and _step 15 the
                // service is asked for 5 more steps and CurrentSteps becomes 15; a _step of 10 or
                // less sends nothing.
                if (data.CurrentSteps >= _step)
                {
                    continue;
                }

                GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(_id, _step - data.CurrentSteps, (bool _success) => { });
                data.CurrentSteps = _step;
            }
        }

        public void RevealAchievement(string _id)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            if (!AchievementLoaded)
            {
                return;
            }

            if (!Social.localUser.authenticated)
            {
                return;
            }

            // Reports 0 percent progress and ignores the result.
            Social.ReportProgress(_id, 0.0f, (bool _success) => { });
        }

        public void ResetAchievement(string _achievementId)
        {
        }

        public void ResetAllAchievements()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            // Rebuilds the table from the resource, which restores entries removed on unlock and
            // sets every CurrentSteps back to 0; nothing is sent to the service.
            LoadAchievements();
        }

        public void SubmitScoreToLeaderBoard()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            if (!Social.localUser.authenticated)
            {
                return;
            }

            // The number of stars earned is submitted as the score.
            Social.ReportScore((int)Game.Instance.Player.PersistentData.NumStarsEarned, LEADERBOARD_ID, (bool _success) => { });
        }

        public void ShowLeaderBoard()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return;
            }

            if (!Social.localUser.authenticated)
            {
                return;
            }

            Social.ShowLeaderboardUI();
        }
        #endregion

        #region callbacks
        private void UpdateAchievementCompleted(AGSUpdateAchievementResponse _response)
        {
            // Removes itself from the event first, so one subscription handles exactly one
            // response.
            AGSAchievementsClient.UpdateAchievementCompleted -= UpdateAchievementCompleted;
            Debug.Log("UpdateAchievementCompleted: " + _response.achievementId + " " + _response.error);
        }

        private void OnGCLeaderBoardScoreSubmitted(GK_LeaderboardResult _result)
        {
        }
        #endregion

        #region MonoBehaviour methods
        private void Awake()
        {
            // The loading flag starts cleared, and the table is built before anything can query
            // it.
            m_achievementsLoading = false;
            LoadAchievements();

            gameObject.AddComponent<GooglePlayQuestManager>();

            GameCenterManager.OnLeadrboardInfoLoaded += OnGCLeaderboardInfoLoaded;
        }
        #endregion

        #region private callbacks
        private void OnGCLeaderboardInfoLoaded(GK_LeaderboardResult _result)
        {
        }

        private void OnAchievementsLoadedFromGC(ISN_Result _result)
        {
        }

        private void OnAchievementsLoadedFromGP(IAchievement[] _achievements)
        {
            m_achievementsLoading = false;
            // A null array means the load failed; AchievementLoaded stays false and the step
            // counts keep their values.
            AchievementLoaded = _achievements != null;

            if (_achievements == null)
            {
                return;
            }

            foreach (IAchievement achievement in _achievements)
            {
                foreach (AchievementData data in AchievementList)
                {
                    if (data.Id != achievement.id)
                    {
                        continue;
                    }

                    // Converts the service percentage into steps out of TriggerValue1, truncating
                    // toward zero: 40 percent of 25 gives 10.
                    data.CurrentSteps = (int)(achievement.percentCompleted / 100.0 * data.TriggerValue1);
                }
            }
        }
        #endregion

        #region private methods
        private void LoadAchievements()
        {
            // Starts a fresh list, so earlier removals and step counts are discarded.
            AchievementList = new List<AchievementData>();
            TextAsset txt = Resources.Load<TextAsset>("Data/AchievementData");
            // Each line holds one entry; tabs are stripped before the fields are split on ';'.
            string[] achievementTxtLines = txt.text.Split('\n');

            foreach (string line in achievementTxtLines)
            {
                string[] achievementData = line.Replace("\t", string.Empty).Split(';');

                // Blank lines are skipped, including those holding only a carriage return from
                // Windows line endings; a line with fewer than ten fields makes ParseData throw.
                if (achievementData[0] == string.Empty ||
                    achievementData[0] == "\r")
                {
                    continue;
                }

                AchievementData data = new AchievementData();
                data.ParseData(achievementData);
                AchievementList.Add(data);
            }
        }
        #endregion

        #region private data
        /// <summary>
        /// True while a Google Play load request is outstanding.
        /// </summary>
        private bool m_achievementsLoading;
        #endregion
    }
}
