/*
 * Draws one solar system: a sun tinted from a color table, a tilted circular orbit line, and up to
 * Planets.Length planet visuals that loop along a path sampled from that orbit. Awake builds the
 * orbit line and that path once. Init applies a system's data and InitPlanets fills the planet
 * slots from the database. ChangeSystem slides SystemRoot off screen, re-runs Init with the new
 * data when the slide ends, slides it back in and then invokes the caller's callback. Every planet
 * path tween carries the id "PlanetMovement", so ChangePlanetMovement and OnDestroy pause, play or
 * kill them as a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using Vectrosity;

namespace TorvaTec.UI
{
    public class PlanetSystemVisuals : MonoBehaviour
    {
        public float OrbitRadius;
        public float OrbitWidth;
        public int CircleSegements = 64;

        public Transform PlanetsRoot;

        public TextMeshProUGUI SystemName;
        /// <summary>
        /// Fixed pool of slots; InitPlanets fills them in order by the count of matching planets,
        /// so a system must not have more planets than this array has entries.
        /// </summary>
        public PlanetVisual[] Planets;
        public Transform SystemRoot;
        public Transform Sun;
        public Material LineMaterial;
        public Texture LineTexture;
        public Color LineColor;

        public Transform SunGlowObjects_A;
        public Transform SunGlowObjects_B;

        /// <summary>
        /// Indexed by SystemData.Material in Init, so that value must lie within this array.
        /// </summary>
        public Color[] SunLightColors;
        
        /// <summary>
        /// Gets the System Data.
        /// </summary>
        /// <value>The planet system data.</value>
        public PlanetSystemData SystemData { get; private set; }
        /// <summary>
        /// The filled prefix of Planets, in the order the database dictionary enumerates the
        /// system's planets.
        /// </summary>
        public List<PlanetVisual> CurrentPlanets { get; private set; }

        /// <summary>
        /// Line on to attach planets to
        /// </summary>
        VectorLine m_orbitLine = null;

        /// <summary>
        /// Target system held from ChangeSystem until the slide-out ends, where FadeOutComplete
        /// reads it.
        /// </summary>
        PlanetSystemData m_newSystemData;

        /// <summary>
        /// Resting local position of SystemRoot, captured in Awake; every slide-in tweens back to
        /// it.
        /// </summary>
        Vector3 m_systemPosition;

        /// <summary>
        /// Moving to a lower id slides out to +40 x and enters from -40 x; moving to a higher or
        /// equal id does the reverse.
        /// </summary>
        private static readonly Vector3 MOVE_OUT_POSITION = new Vector3(40, -15, 15);
        private static readonly Vector3 MOVE_IN_POSITION = new Vector3(-40, -15, 15);

        /// <summary>
        /// Every fourth orbit point; the planets loop along it as a Catmull-Rom path.
        /// </summary>
        Vector3[] m_movePath;

        public void Init(PlanetSystemData _systemData, Dictionary<int, PlanetSystemData> _planetDatabase)
        {
            // Planet objects are reused between systems, so old path tweens must stop before the
            // slots are refilled.
            foreach( var planet in CurrentPlanets )
            {
                planet.transform.DOKill();
            }
            CurrentPlanets.Clear();
            SystemData = _systemData;

            SystemName.text = I2.Loc.ScriptLocalization.Get(SystemData.Name);
            Sun.transform.localScale = Vector3.one * SystemData.Size;
            // initialize sun mat
            Sun.GetComponent<MeshRenderer>().sharedMaterial.SetColor("_Color", SunLightColors[SystemData.Material]);
            SunGlowObjects_A.GetComponent<MeshRenderer>().sharedMaterial.SetColor("_Color", SunLightColors[SystemData.Material]);
            SunGlowObjects_B.GetComponent<MeshRenderer>().sharedMaterial.SetColor("_Color", SunLightColors[SystemData.Material]);
            Sun.GetComponentInChildren<Light>().color = SunLightColors[SystemData.Material];
            // Must be stored before InitPlanets, which iterates it.
            m_planetDatabase = _planetDatabase;
            InitPlanets(_systemData.Id);
        }

        public void ChangeSystem(PlanetSystemData _newSystemData, Action _callback)
        {
            m_newSystemData = _newSystemData;
            m_changeSystemCompleteCallback = _callback;
            bool fadeNext = m_newSystemData.Id < SystemData.Id;
            FadeOut(fadeNext);
        }

        public void ChangePlanetMovement(bool _move)
        {
            if (!_move)
            {
                DOTween.Pause("PlanetMovement");
                return;
            }
            DOTween.Play("PlanetMovement");
        }

        public void OnDestroy()
        {
            VectorLine.Destroy(ref m_orbitLine);
            m_orbitLine = null;
            foreach (var planet in CurrentPlanets)
            {
                planet.transform.DOKill();
                Destroy(planet);
            }
            CurrentPlanets.Clear();
            CurrentPlanets = null;
            // Killed without completing, since the slide's callbacks would load a new system
            // into the planets just cleared.
            SystemRoot.transform.DOKill();
            DOTween.Kill("PlanetMovement");
        }

        /// <summary>
        /// Animates the unlocking of all planets, one after another.
        /// </summary>
        /// <returns>The delay after the last unlock animation.</returns>
        public float AnimateUnlocking(float _delay)
        {
            float delay = _delay;
            for (int i = 0; i < Planets.Length; ++i)
            {
                // Only planets that start an unlock push the next one a second later; from 0.5
                // with planets 0 and 2 unlocking, they start at 0.5 and 1.5, and 2.5 is returned.
                if (Planets[i].AnimateUnlocking(delay))
                {
                    delay++;
                }
            }
            return delay;
        }

        public void UpdateLocksAndStars()
        {
            for (int i = 0; i < Planets.Length; ++i)
            {
                Planets[i].UpdateLocksAndStars();
            }
        }

        Action m_changeSystemCompleteCallback;
        Dictionary<int, PlanetSystemData> m_planetDatabase;
        private void Awake()
        {
            CurrentPlanets = new List<PlanetVisual>();
            // Capacity allows two points per circle segment.
            m_orbitLine = new VectorLine("orbit", new List<Vector3>(CircleSegements * 2), OrbitWidth);
            // Vector3.up rotated by these angles is the normal of the tilted orbit plane.
            var direction = Quaternion.Euler(26, -5f, 356) * Vector3.up;
            m_orbitLine.MakeCircle(Vector3.zero, direction, OrbitRadius, CircleSegements);
            m_orbitLine.Draw3DAuto();
            m_orbitLine.material = LineMaterial;
            m_orbitLine.texture = LineTexture;
            // Parented to SystemRoot so the orbit slides along with the planets.
            m_orbitLine.rectTransform.SetParent(SystemRoot);
            m_orbitLine.rectTransform.localPosition = Vector3.zero;
            m_orbitLine.color = LineColor;
            m_orbitLine.joins = Joins.Weld;

            m_systemPosition = SystemRoot.localPosition;
            // With 128 orbit points, indices 0, 4, …, 124 are kept, giving a 32-point path.
            m_movePath = new Vector3[m_orbitLine.points3.Count / 4];
            for (int i = 0; i < m_orbitLine.points3.Count; ++i)
            {
                if (i % 4 == 0)
                {
                    m_movePath[i / 4] = m_orbitLine.points3[i];
                }
            }
        }
        private void OnDisable()
        {
        }
        private Vector3 GetPlanetPosition(int _index)
        {
            // Spaces planets evenly over the orbit points: with 128 points and 4 current planets,
            // index 2 maps to point 64. Needs at least one current planet.
            int pointIndex = (m_orbitLine.points3.Count / CurrentPlanets.Count) * _index;
            return m_orbitLine.points3[pointIndex];
        }
        private void FadeIn(bool _next)
        {
            MasterAudio.PlaySoundAndForget("servo_move_02");
            if (_next)
            {
                SystemRoot.localPosition = MOVE_IN_POSITION;
            }
            else
            {
                SystemRoot.localPosition = MOVE_OUT_POSITION;
            }
            // The callback runs only after the 0.5 s slide-in, and it must be non-null.
            SystemRoot.transform.DOLocalMove(m_systemPosition, 0.5f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                m_changeSystemCompleteCallback.Invoke();
            });
        }
        private void FadeOutComplete()
        {
            // Computed before Init replaces SystemData, so it matches the direction used for the
            // slide-out.
            bool fadeNext = m_newSystemData.Id < SystemData.Id;
            Init(m_newSystemData, m_planetDatabase);
            FadeIn(fadeNext);
        }
        private void FadeOut(bool _next)
        {
            MasterAudio.PlaySoundAndForget("servo_latch");
            Vector3 position = _next ? MOVE_OUT_POSITION : MOVE_IN_POSITION;
            // The new system is loaded in FadeOutComplete while the root is off screen.
            SystemRoot.transform.DOLocalMove(position, 0.5f).SetEase(Ease.InQuad).OnComplete(FadeOutComplete);
        }

        private void InitPlanets(int _systemId)
        {
            int currentIndex = 0;
            foreach(var kvp in m_planetDatabase)
            {
                // Only planets whose SystemOrGalaxy equals the id fill slots.
                if (kvp.Value.SystemOrGalaxy != _systemId) continue;
                PlanetVisual planetVis = Planets[currentIndex];
                planetVis.Init(SystemData.Name, kvp.Value, (int)Game.Instance.Player.PersistentData.NumStarsInPlanetSelection);
                CurrentPlanets.Add(planetVis);
                currentIndex++;
            }

            int countPos = m_movePath.Length;

            for (int i = 0; i < Planets.Length; ++i)
            {
                // Slots beyond the current system's planet count are hidden.
                if( i >= CurrentPlanets.Count )
                {
                    Planets[i].gameObject.SetActive(false);
                    continue;
                }
                CurrentPlanets[i].transform.DOKill();
                Planets[i].gameObject.SetActive(true);
                CurrentPlanets[i].SetPlanetPosition(m_movePath[m_movePath.Length - 1]);
                // Each loop lasts 50 s and repeats forever. Integer division spreads start
                // waypoints: with 32 path points and 3 planets, they start at waypoints 0, 10 and
                // 20 and keep playing.
                CurrentPlanets[i].transform.DOLocalPath(m_movePath, 50.0f, PathType.CatmullRom, PathMode.Full3D, 5).SetEase(Ease.Linear).SetLoops(-1).SetId("PlanetMovement").GotoWaypoint(countPos / CurrentPlanets.Count * i, true);
            }
        }
    }
}
