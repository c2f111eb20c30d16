/*
 * Drives a node's on-screen life with DOTween tweens and an Animator. InitLanding drops the node
 * from a random point high above onto a landing point after a delay, and InitStart lifts it and
 * flies it to a new point. Both paths end in the HARVESTING state with the energy beam on, then
 * call the callback stored by the latest Init call. ForceIdle skips whatever is running and snaps
 * the node to the stored target. Awake must run first, since it caches the Animator, the
 * "node_rotation" child and the thruster particle systems that the other methods use.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

namespace TorvaTec
{
    public class NodeAnimationController : MonoBehaviour
    {
        public GameObject Beam;
        public GameObject NodeMiddle;
        public GameObject LandingSmokeRing;
        public GameObject Thrusters;
        public GameObject EnergyBeam;
        public GameObject AllUpgrades;
        public GameObject AttackUpgrade;
        public GameObject ProductionUpgrade;
        public GameObject ShieldUpgrade;
        public GameObject StorageUpgrade;
        public MeshRenderer[] NodeWings;

        /// <summary>
        /// Set to STARTING in Awake, LANDING by InitLanding, HARVESTING once a landing, move or
        /// idle ends, and OFF by Shutdown.
        /// </summary>
        public NodeAnimationState NodeAnimationState { get; private set; }

        /// <summary>
        /// Base landing time in seconds; LandNode adds a random jitter of up to half a second
        /// either way.
        /// </summary>
        [SerializeField] public float LandingDuration;

        public float FlyToDuration;

        private Transform m_nodeRotationTransform;
        private Animator m_nodeAnimationController;

        private ParticleSystem m_thruster;
        private ParticleSystem m_sparks;

        /// <summary>
        /// Target shared by the landing tween, the fly-to sequence and the snap in ForceIdle; each
        /// Init call overwrites it.
        /// </summary>
        private Vector3 m_landingPosition = new Vector3(0, 0, 0);

        /// <summary>
        /// Two full turns on Y. RotateMode.FastBeyond360 makes the tween spin through them instead
        /// of treating 720 as 0.
        /// </summary>
        private readonly Vector3 m_nodeLandingRotation = new Vector3(0, 720, 0);

        /// <summary>
        /// Only one callback is kept, so a new Init call replaces any callback still pending.
        /// </summary>
        private System.Action m_onComplete;

        private Sequence m_landing;
        private Sequence m_starting;

        private Tween m_startLandTween;

        /// <summary>
        /// Places the node at a random x and z in [-10, 10] and y in [30, 35], then schedules
        /// LandNode after _delay seconds. The upgrades stay hidden until StartHarvesting.
        /// </summary>
        public void InitLanding(Vector3 _landingPoint, float _delay, System.Action _onComplete = null)
        {
            AllUpgrades.SetActive(false);
            transform.position = new Vector3(Random.Range(-10.0f, 10.0f), Random.Range(30.0f, 35.0f),
                Random.Range(-10.0f, 10.0f));
            transform.localScale = Vector3.one;
            m_landingPosition = _landingPoint;

            NodeAnimationState = NodeAnimationState.LANDING;
            m_onComplete = _onComplete;
            
            // Kept so ForceIdle can end the wait early.
            m_startLandTween = DOVirtual.DelayedCall(_delay, LandNode);
        }

        /// <summary>
        /// Starts the move at once, with no delay; the callback runs from RespostionComplete when
        /// the sequence ends.
        /// </summary>
        public void InitStart(Vector3 _flyToPosition, System.Action _onComplete = null)
        {
            m_landingPosition = _flyToPosition;
            NodeAnimationState = NodeAnimationState.STARTING;
            m_onComplete = _onComplete;
            RepositionNode(m_landingPosition);
        }


        /// <summary>
        /// Timeline: the rise of 15 units runs from 0 to 1 s and then calls Unfold(0.5f), the move
        /// to the target runs from 0.75 to 2.75 s and then calls Land, and the spin runs from 0.15
        /// to 3.15 s. The spin is the longest, so the sequence completes at 3.15 s.
        /// </summary>
        private void RepositionNode(Vector3 _flyToPosition)
        {
            LandingSmokeRing.gameObject.SetActive(false);
            Thrusters.gameObject.SetActive(true);
            m_thruster.Play();
            m_sparks.Play();

            m_starting = DOTween.Sequence();
            //fly up
            m_starting.Append(
                transform.DOMoveY(transform.position.y + 15.0f, 1f)
                    .SetEase(Ease.InCubic)
                    .OnComplete(() => { Unfold(0.5f); }));
            //fly to new destination
            m_starting.Insert(0.75f,
                transform.DOMove(_flyToPosition, 2f).SetEase(Ease.InOutCubic)
                    .OnComplete(Land));
            m_starting.Insert(0.15f, m_nodeRotationTransform.DORotate(m_nodeLandingRotation, 3, RotateMode.FastBeyond360));
            m_starting.OnComplete(RespostionComplete);

            // Runs outside the sequence, so killing m_starting does not stop it. It sets the Speed
            // parameter to -0.5, the opposite sign from the Unfold(0.5f) call at 1 s.
            DOVirtual.DelayedCall(0.25f, () => { Unfold(-0.5f); });
        }

        public void Idle()
        {
            m_nodeAnimationController.SetTrigger("Idle");
            NodeAnimationState = NodeAnimationState.HARVESTING;
        }

        public void Shutdown()
        {
            m_nodeAnimationController.SetTrigger("ShutDown");
            EnergyBeam.SetActive(false);
            NodeAnimationState = NodeAnimationState.OFF;
        }

        /// <summary>
        /// Called at the end of m_starting. ForceIdle snaps the node to the target before the
        /// caller's callback runs.
        /// </summary>
        public void RespostionComplete() // is invoked on tweenComplete
        {
            ForceIdle();
            m_onComplete?.Invoke();
        }

        /// <summary>
        /// Kill(true) completes a tween before killing it. A pending landing delay therefore first
        /// runs LandNode, and the next line then completes that landing, which runs StartHarvesting
        /// and the stored callback.
        /// </summary>
        public void ForceIdle()
        {
            if(m_startLandTween != null)
                m_startLandTween.Kill(true);
            m_landing.Kill(true);
            // A move still running is stopped, so it neither moves the node after the snap nor
            // completes again.
            m_starting.Kill();

            gameObject.transform.position = m_landingPosition;
            EnergyBeam.SetActive(true);
            m_nodeAnimationController.SetTrigger("Idle");
            Thrusters.gameObject.SetActive(false);
            LandingSmokeRing.gameObject.SetActive(false);
            NodeAnimationState = NodeAnimationState.HARVESTING;
        }

        /// <summary>
        /// Hides all four upgrade meshes, then shows at most one, picked in the order PRODUCTION,
        /// STORAGE, ATTACK, DEFENSE and tinted with the owner's upgrade material. A null card
        /// leaves all four hidden.
        /// </summary>
        public void MakeUpgradeVisible(CardData _cardData, int _ownerId)
        {
            ProductionUpgrade.SetActive(false);
            StorageUpgrade.SetActive(false);
            AttackUpgrade.SetActive(false);
            ShieldUpgrade.SetActive(false);
            if (_cardData == null)
                return;

            if (_cardData.Modifiers.ContainsKey(CardData.ModifierEnum.PRODUCTION))
            {
                ProductionUpgrade.SetActive(true);
                ProductionUpgrade.GetComponent<MeshRenderer>().sharedMaterial = GraphicManager.Instance.PlayerMaterialsUpgrade[_ownerId];
            }
            else if (_cardData.Modifiers.ContainsKey(CardData.ModifierEnum.STORAGE))
            {
                StorageUpgrade.SetActive(true);
                StorageUpgrade.GetComponent<MeshRenderer>().sharedMaterial = GraphicManager.Instance.PlayerMaterialsUpgrade[_ownerId];
            }
            else if (_cardData.Modifiers.ContainsKey(CardData.ModifierEnum.ATTACK))
            {
                AttackUpgrade.SetActive(true);
                AttackUpgrade.GetComponent<MeshRenderer>().sharedMaterial = GraphicManager.Instance.PlayerMaterialsUpgrade[_ownerId];
            }
            else if (_cardData.Modifiers.ContainsKey(CardData.ModifierEnum.DEFENSE))
            {
                ShieldUpgrade.SetActive(true);
                ShieldUpgrade.GetComponent<MeshRenderer>().sharedMaterial = GraphicManager.Instance.PlayerMaterialsUpgrade[_ownerId];
            }
        }

        /// <summary>
        /// _ownerId indexes GraphicManager.PlayerMaterialsNodes, so it must be a valid index there.
        /// </summary>
        public void SetPlayerColor(int _ownerId)
        {
            foreach (var meshRenderer in NodeWings)
                meshRenderer.sharedMaterial = GraphicManager.Instance.PlayerMaterialsNodes[_ownerId];
        }

        #region Unity callbacks and methods

        void Awake()
        {
            NodeAnimationState = NodeAnimationState.STARTING;
            m_nodeAnimationController = gameObject.GetComponent<Animator>();
            m_nodeRotationTransform = gameObject.transform.Find("node_rotation");
            LandingSmokeRing.gameObject.SetActive(false);
            EnergyBeam.SetActive(false);
            Thrusters.SetActive(false);
            m_thruster = Thrusters.GetComponent<ParticleSystem>();
            m_sparks = Thrusters.GetComponentInChildren<ParticleSystem>();
        }

        private void LandNode()
        {
            MasterAudio.PlaySoundAndForget("node_land");
            LandingSmokeRing.gameObject.SetActive(false);
            EnergyBeam.SetActive(false);
            Thrusters.SetActive(true);

            // Example: with LandingDuration 3 and a jitter of 0.2, the landing takes 3.2 s, the
            // wings unfold at 1.6 s, Land runs at 2.7 s and StartHarvesting runs at 3.2 s.
            float landingDuration = LandingDuration + Random.Range(-0.5f, 0.5f);
            float timeUntilUnfold = landingDuration / 2.0f;
            // The wings unfold halfway through the landing.
            DOVirtual.DelayedCall(timeUntilUnfold, () => { Unfold(); }, false);

            m_landing = DOTween.Sequence();
            m_landing.Append(m_nodeRotationTransform.DORotate(m_nodeLandingRotation, landingDuration, RotateMode.FastBeyond360));
            // Swaps the thrusters for the smoke ring half a second before touchdown.
            m_landing.InsertCallback(landingDuration - 0.5f, Land);
            m_landing.Insert(0.0f, transform.DOMove(m_landingPosition, landingDuration).SetEase(Ease.OutSine))
                .OnComplete(StartHarvesting); //Invokes the rest of the animation after "LandingDuration" seconds
            // Dividing by Time.timeScale sets the sound's delay so it lines up with touchdown when
            // game time is scaled; for example, 3 s at time scale 2 gives 1.5 s.
            MasterAudio.PlaySoundAndForget("node_land_impact", 1f, null, landingDuration / Time.timeScale);
        }

        private void Unfold(float _direction = 0.5f)
        {
            m_thruster.Stop();
            m_sparks.Stop();
            m_nodeAnimationController.SetFloat("Speed", _direction);
            m_nodeAnimationController.SetTrigger("UnfoldWings");
        }

        private void Land()
        {
            Thrusters.gameObject.SetActive(false);
            LandingSmokeRing.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the upgrades again, which InitLanding hid.
        /// </summary>
        private void StartHarvesting()
        {
            m_nodeAnimationController.SetTrigger("StartHarvesting");
            AllUpgrades.SetActive(true);
            EnergyBeam.SetActive(true);
            NodeAnimationState = NodeAnimationState.HARVESTING;
            m_onComplete?.Invoke();
        }

        #endregion
    }
}
