using DarkTonic.MasterAudio;
using I2.Loc;
using GarneRa.UI.Tooltip;
using GarneRa.utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class MainMenuPanel : MonoBehaviour
    {
        public Button AchievementButton;
        public Button QuestButton;
        public Button LeaderboardButton;
        public UIToolTip ToolTip;
        public TextMeshProUGUI GameCenterGooglePlayLabel;
        public TextMeshProUGUI GameCenterGooglePlayConnected;
        public Button GameCenterGooglePlayButton;
        public Image GooglePlayIcon;
        public Image GameCenterIcon;
        public Image GameCircleIcon;

        private readonly System.Action[] m_buttonMethodsToInit = {
            Button_Start,
#if !UNITY_WEBGL
            Button_Settings2,
#endif
        };

        private static string m_signIn = "Sign in";
        private static string m_signOut = "Sign out";
        private static string m_wantToLeaveGame = "Do you really want to leave the game?";
        private static string m_pleaseConnectTo = "Please connect to";
        private static string m_yes = "(YES)";
        private static string m_no = "(NO)";

        public static YesNoRequesterPanel YesNoRequester { get; private set; }

        private void OnEnable()
        {
            RewardedAds.Instance.CacheRewardedVideo();

            //enable and disable game object to change between the 2 connected texts
            //game center/google play and amazon game circle
            GameCenterGooglePlayButton.gameObject.SetActive(false);
            GameCenterGooglePlayButton.gameObject.SetActive(true);

            GooglePlayIcon.gameObject.SetActive(true);
            GameCircleIcon.gameObject.SetActive(false);
            GameCenterIcon.gameObject.SetActive(false);

            GameCenterGooglePlayLabel.text = "Google Play";
            GameCenterGooglePlayConnected.text =
                Social.localUser.authenticated
                    ? ScriptLocalization.Get(m_signOut)
                    : ScriptLocalization.Get(m_signIn);

            if (YesNoRequester == null)
            {
                YesNoRequester = Utils.InstantiateFromResource<YesNoRequesterPanel>
                    ("UIPrefabs/UIStatePanels/SubPanels/YesNoRequesterPanel", transform, "YesNoRequester");
                YesNoRequester.gameObject.SetActive(false);
                YesNoRequester.transform.ResetItemTransform();
                YesNoRequester.rectTransform().anchoredPosition = new Vector3(0, -330f, 0);
            }

            QuestButton.gameObject.SetActive(true);
        }

        public void OnGameCenterGooglePlayButton()
        {
            if (!Social.localUser.authenticated)
            {
                Social.localUser.Authenticate(OnGooglePlayConnectionResult);
            }
            else
            {
                GooglePlayGames.PlayGamesPlatform.Instance.SignOut();

                Game.Instance.ConnectToGameServices = false;
                PlayerPrefs.SetInt("ConnectToGameServices", 0);
                PlayerPrefs.Save();

                GameCenterGooglePlayConnected.text = ScriptLocalization.Get(m_signIn);
            }
        }

        private void OnGooglePlayConnectionResult(bool _success)
        {
            if (!_success) 
                return;

            Game.Instance.ConnectToGameServices = Social.localUser.authenticated;
            PlayerPrefs.SetInt("ConnectToGameServices", 
                Game.Instance.ConnectToGameServices ? 1 : 0);
            PlayerPrefs.Save();
            GameCenterGooglePlayConnected.text =
                Social.localUser.authenticated
                    ? ScriptLocalization.Get(m_signOut)
                    : ScriptLocalization.Get(m_signIn);

            if (Social.localUser.authenticated && !AchievementManager.Instance.AchievementLoaded)
                AchievementManager.Instance.LoadAllAchievementsFromService();
        }

        private void Start()
        {
            BottomNavigation container = GetComponentInChildren<BottomNavigation>();
            container.InitButtons(m_buttonMethodsToInit);
            container.ShowButtons();
        }

        #region Button event handler

        public static void Button_Quit()
        {
            Application.Quit();
        }

        public static void QuitGame()
        {
            YesNoRequester.Show(ScriptLocalization.Get(m_wantToLeaveGame), Button_Quit, null);
        }

        private static void Button_Start()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
        }

        private static void Button_Editor2()
        {
            MasterAudio.PlaySoundAndForget("ui_button");

            Game.Instance.GameFsm.SetState(Game.STATE_LEVEL_EDIT);
        }

        private static void Button_Settings2()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.GameFsm.SetState(Game.STATE_SETTINGS);
        }

        public void ShowAchievements()
        {
            bool connected = false;
            string connectedTo = "GC/GPS";

            connected = Social.localUser.authenticated;
            connectedTo = "Google Play Game Services";
            
            if (connected)
                AchievementManager.Instance.ShowAchievements();
            else
                ToolTip.Show(AchievementButton.transform.position,
                    ScriptLocalization.Get(m_pleaseConnectTo) + " " + connectedTo);
        }

        public void ShowLeaderBoard()
        {
            bool connected = false;
            string connectedTo = "GC/GPS/Amazon";

            connected = Social.localUser.authenticated;
            connectedTo = "Google Play Game Services";
            
            if (connected)
                AchievementManager.Instance.ShowLeaderBoard();
            else
                ToolTip.Show(LeaderboardButton.transform.position,
                    ScriptLocalization.Get(m_pleaseConnectTo) + " " + connectedTo);
        }

        public void ShowQuests()
        {
            bool connected = Social.localUser.authenticated;
            string connectedTo = "Google Play Game Services";

            if (connected)
                GooglePlayQuestManager.Instance.ShowAllQuests();
            else
                ToolTip.Show(QuestButton.transform.position,
                    ScriptLocalization.Get(m_pleaseConnectTo) + " " + connectedTo);
        }

        #endregion
    }
}
