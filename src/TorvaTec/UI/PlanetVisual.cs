/*
 * Shows one planet in the system view. Init scales the model, collider and selection marker from
 * the planet data, builds the label, and then calls UpdateLocksAndStars. UpdateLocksAndStars sets
 * the lock, the "new" badge, the active model, the material and the difficulty stars from the
 * player's saved progress. AnimateUnlocking, given staggered delays by the system view, shakes the
 * lock, fades it out and then shows the "new" badge. ShowSelected replays a marker animation, and
 * OnDisable or OnDestroy complete any running marker and lock tweens.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

namespace TorvaTec.UI
{
    public class PlanetVisual : MonoBehaviour
    {
        public Transform PlanetRoot;
        /// <summary>
        /// UpdateLocksAndStars leaves only the model whose index equals Data.Model active.
        /// </summary>
        public MeshRenderer[] PlanetModels;

        public GameObject StarContainer;
        public GameObject Selected;
        /// <summary>
        /// Indexed up to Game.NUM_DIFFICULTIES, so it needs at least that many entries.
        /// </summary>
        public Image[] Stars;
        public GameObject New;
        public GameObject Lock;
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI StarsLabel;
        public Material[] PlanetMaterials;
        public GameObject Reward;
        public RectTransform PlanetUITransform;
        /// <summary>
        /// Gets the system data.
        /// </summary>
        /// <value>The planet system data.</value>
        public PlanetSystemData Data { get; private set; }

        /// <summary>
        /// Gets the collider.
        /// </summary>
        /// <value>The collider.</value>
        public SphereCollider Collider { get; private set; }
        /// <summary>
        /// Multiplied by Data.Size: size 1 gives a scale of 2.7 and a collider radius of 4.05.
        /// </summary>
        public float NormalScale = 2.7f;

        /// <summary>
        /// Init the specified data.
        /// </summary>
        /// <param name="_data">Data.</param>
        public void Init(string _systemName, PlanetSystemData _data, int _starAchieved)
        {
            Collider = GetComponent<SphereCollider>();
            PlanetRoot.localScale = Vector3.one * (NormalScale * _data.Size);
            Collider.radius = PlanetRoot.localScale.x * 1.5f;
            // Data has to be set first, because UpdateLocksAndStars returns early while it is
            // null.
            Data = _data;
            NameLabel.text = I2.Loc.ScriptLocalization.Get(_systemName) + " " + I2.Loc.ScriptLocalization.Get(_data.Name);
            UpdateLocksAndStars();
            // The marker scales by Size alone, without NormalScale.
            Selected.transform.localScale = _data.Size * Vector3.one;
            Reward.SetActive(_data.Elite);
        }

        public void UpdateLocksAndStars()
        {
            if (Data == null)
                return;

            PersistentPlayerData persistentPlayerData = Game.Instance.Player.PersistentData;

            // Is the level locked
            Lock.SetActive(Data.Stars > (int)persistentPlayerData.NumStarsInPlanetSelection);
            if (Lock.activeSelf)
            {
                // Alpha is restored because the unlock animation fades it to 0.
                Lock.GetComponent<CanvasGroup>().alpha = 1.0f;
                StarsLabel.text = persistentPlayerData.NumStarsEarned + "/" + Data.Stars;
                New.SetActive(false);
            }
            else
            {
                // Unlocked planets show the badge until their id is in LevelsPlayed.
                New.SetActive(!persistentPlayerData.LevelsPlayed.Contains(Data.Id));
            }

            for (int i = 0; i < PlanetModels.Length; ++i)
            {
                var planet = PlanetModels[i];
                planet.gameObject.SetActive(Data.Model == i);

                planet.sharedMaterial = PlanetMaterials[Playfield.PlanetColor(Data.StoryName)];
            }

            // Get the max difficulty
            int maxDifficulty = 0;
            if (persistentPlayerData.LevelDifficulty.ContainsKey(Data.Id))
            {
                // The stored value plus one is the count of full stars, so a stored 1 fills two
                // stars and a missing entry fills none.
                maxDifficulty = persistentPlayerData.LevelDifficulty[Data.Id] + 1;
            }

            for (int i = 0; i < Game.NUM_DIFFICULTIES; ++i)
            {
                Stars[i].gameObject.SetActive(i < Data.Difficulties);
            }

            for (int i = 0; i < Data.Difficulties; ++i)
            {
                Stars[i].sprite = GarneRa.SpriteManager.Instance.GetSprite(i + 1 > maxDifficulty ? "starEmpty_iconSmall" : "starFull_iconSmall");
            }
        }

        public void SetPlanetPosition(Vector3 _position)
        {
            transform.localPosition = _position;
        }
        Sequence m_planetSelectionMarker;
        public void ShowSelected(bool _selected)
        {
            Image image = Selected.GetComponent<Image>();
            // Resets to opaque white before the fade below tweens from transparent.
            image.color = new Color32(255, 255, 255, 255);
            // A new sequence is made on every call, after the previous one is completed, so an
            // earlier selection can't leave the marker mid-fade, rotated or scaled.
            m_planetSelectionMarker.Kill(true);
            m_planetSelectionMarker = DOTween.Sequence();
            Selected.SetActive(_selected);
            if (_selected)
            {
                // These From tweens start at alpha 0, a 45° rotation and a 1.25 scale, and all
                // begin at time 0 to settle on the marker's set values.
                m_planetSelectionMarker.Append(image.DOFade(0.0f, 0.5f).From());
                m_planetSelectionMarker.Insert(0.0f, Selected.transform.DOLocalRotate(new Vector3(0, 0, 45), 0.25f).From());
                m_planetSelectionMarker.Insert(0.0f, Selected.transform.DOScale(1.25f, 0.5f).From().SetEase(Ease.OutBounce));
            }
            else
            {
                m_planetSelectionMarker.Kill(true);
            }
        }

        private void OnDisable()
        {
            // Completing instead of only stopping leaves the marker and lock at their final
            // values.
            m_planetSelectionMarker.Kill(true);
            Lock.transform.DOKill(true);
            Lock.GetComponent<CanvasGroup>().DOKill(true);
        }
        private void OnDestroy()
        {
            OnDisable();
        }

        /// <summary>
        /// Animates the unlocking.
        /// </summary>
        /// <returns><c>true</c>, if unlocking was animated, <c>false</c> otherwise.</returns>
        public bool AnimateUnlocking(float _delay)
        {
            if (!gameObject.activeSelf)
                return false;

            if (!Lock.activeSelf)
                return false;

            PersistentPlayerData persistentPlayerData = Game.Instance.Player.PersistentData;
            // Unlock is checked against NumStarsEarned, while the lock itself was set from
            // NumStarsInPlanetSelection.
            if (Data.Stars > (int)persistentPlayerData.NumStarsEarned)
                return false;

            // A one-second shake after the given delay, and FadeOutLock is chained on completion.
            Lock.transform.DOShakePosition(1f, 1, 25, 90, false).SetDelay(_delay).OnComplete(FadeOutLock);
            return true;
        }

        /// <summary>
        /// Fades the out lock.
        /// </summary>
        private void FadeOutLock()
        {
            MasterAudio.PlaySoundAndForget("planet_unlock");
            // Hiding and the badge swap wait for the 0.5 s fade to finish.
            Lock.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(UnlockComplete);
        }

        /// <summary>
        /// Unlocks the complete.
        /// </summary>
        private void UnlockComplete()
        {
            Lock.SetActive(false);
            New.SetActive(true);
        }
    }
}
