using System;
using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// Rating prompt. RatingPopup in persistent data counts how often it has been deferred.
    /// </summary>
    public class RatingPopup : MonoBehaviour
    {
        Action m_openGachaCallback;

        public void Show(Action _openGachas)
        {
            // Show this
            gameObject.SetActive(true);
            m_openGachaCallback = _openGachas;
        }

        public void OnLater()
        {
            // count this pop up
            Game.Instance.Player.PersistentData.RatingPopup++;
            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);

            // Hide the rating popup
            gameObject.SetActive(false);
            
            // show the menu UI
            GameUI.Instance.HideUI(false);

            // open the gear draws waiting behind the popup
            if (m_openGachaCallback != null && Game.Instance.Player.PersistentData.GachaDraws.Count > 0)
            {
                m_openGachaCallback();
            }
            m_openGachaCallback = null;
        }

        public void RateGame()
        {
            // Opens the Android store page for this app's bundle id.
            Application.OpenURL("market://details?id=" + Application.bundleIdentifier);

            // Sets the count straight to the maximum, while "later" raises it by one.
            Game.Instance.Player.PersistentData.RatingPopup = Game.MAX_RATING_POPUPS;
            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);

            // Hide the rating popup
            gameObject.SetActive(false);

            // show the menu UI
            GameUI.Instance.HideUI(false);

            // open the gear draws waiting behind the popup
            if (m_openGachaCallback != null && Game.Instance.Player.PersistentData.GachaDraws.Count > 0)
            {
                m_openGachaCallback();
            }
            m_openGachaCallback = null;
        }
    }
}
