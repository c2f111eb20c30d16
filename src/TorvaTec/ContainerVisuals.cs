/*
 * Drives a node container's look from its NodeContainer: size follows the virus fill, a scale
 * punch fires on each audio beat, the mesh spins while not full, and a looping colour pulse can
 * mark it as full. Init must run before Update does anything, and Quit detaches it. The beat tween
 * and UpdateScale both write localScale, so the shared m_blockAutoScale flag makes UpdateScale
 * stand aside while a punch plays.
 */
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;
using GarneRa;

namespace TorvaTec
{
    public class ContainerVisuals : MonoBehaviour
    {
        public GameObject ContainerObject;
        public Renderer ContainerRenderer;
        public GameObject PaintObject;
        public Renderer PaintCookieRenderer;

        /// <summary>
        /// BeatPunchFull replaces BeatPunch once Scale reaches the maximum; at its zero default a
        /// full container does not pulse.
        /// </summary>
        public Vector3 BeatPunchFull = new Vector3(0f, 0f, 0f);
        public Vector3 BeatPunch = new Vector3(0.1f, 0.1f, 0.1f);

        private float m_smoothScale;
        private float m_scaleVelocity;
        private Color m_currentColor;
        public float Scale { get; private set; }
        private Tweener m_bpmTweener;
        

        /// <summary>
        /// Null until Init and again after Quit or destroy; Update returns early while it is null.
        /// </summary>
        private NodeContainer m_nodeContainer;
        private float m_rotSpeedModifier;
        private float m_maxScale;
        private Tweener m_displayAsFullTweener;

        public void Init(NodeContainer _nodeContainer)
        {
            // Killing the old beat tween first keeps a second pulse chain from running if Init is
            // called again.
            if (m_bpmTweener != null)
            {
                m_bpmTweener.Kill();
            }

            m_nodeContainer = _nodeContainer;

            m_maxScale = 1f;

            // The pulse waits for the next beat, so its OnStart sets the block flag later;
            // clearing it here lets this first UpdateScale run.
            TriggerBeatPulse();
            m_blockAutoScale = false;
            UpdateScale();

            if (ContainerObject)
            {
                ContainerObject.transform.localEulerAngles = Vector3.up * Random.Range(0f, 360f);
            }
        }

        public void Quit()
        {
            m_nodeContainer = null;
            if (m_bpmTweener != null)
            {
                m_bpmTweener.Kill();
            }

            m_blockAutoScale = false;
        }

        public void ToggleFullEffect(bool _full)
        {
            if (_full)
            {
                if (m_displayAsFullTweener == null)
                {
                    // Created once and reused: it loops forever, yoyoing _ColorAdd up to twice the
                    // colour current at creation, so a later SetColor does not change its target.
                    m_displayAsFullTweener = ContainerRenderer.material.DOColor(m_currentColor + m_currentColor, "_ColorAdd", GraphicManager.Instance.ContainerFullEffectDuration)
                        .SetLoops(-1, LoopType.Yoyo);
                }
                else
                {
                    m_displayAsFullTweener.Play();
                }
            }
            else if (m_displayAsFullTweener != null)
            {
                m_displayAsFullTweener.Pause();
                // Pausing leaves _ColorAdd mid-pulse, so it is reset to black to drop the glow.
                ContainerRenderer.material.SetColor("_ColorAdd", Color.black);
            }
        }

        public void SetColor(Color _color)
        {
            m_currentColor = _color;
            ContainerRenderer.material.SetColor("_ColorA", _color);
            Color playerColor = GraphicManager.Instance.WeakPlayerColor;
            // _ColorB blends toward the weak player colour by that colour's alpha: alpha 0 keeps
            // _color, alpha 1 uses the player colour.
            ContainerRenderer.material.SetColor("_ColorB", Color.Lerp(_color, playerColor, playerColor.a));

            PaintCookieRenderer.material.color = _color;
        }

        private void TriggerBeatPulse()
        {
            var beatPunch = Scale >= m_maxScale ? BeatPunchFull : BeatPunch;
            // Delayed to the next beat, it blocks automatic scaling when it starts so UpdateScale
            // does not overwrite the punch, and chains the next pulse on completion; the true flag
            // makes it ignore Time.timeScale.
            m_bpmTweener = ContainerObject.transform.DOPunchScale(beatPunch, 0.1f, vibrato: 0)
                .SetDelay(AudioSystem.Instance.getTimeToNextBeat())
                .OnStart(() => m_blockAutoScale = true)
                .SetRecyclable(true)
                .OnComplete(RestartTriggerBeat)
                .SetUpdate(UpdateType.Normal, true);
        }

        /// <summary>
        /// Clears the block and schedules the next beat, so pulses repeat until the tween is killed
        /// by Init, Quit or OnDisable.
        /// </summary>
        private void RestartTriggerBeat()
        {
            m_blockAutoScale = false;
            m_bpmTweener.Kill();
            TriggerBeatPulse();
        }

        private void OnDisable()
        {
            // A disabled container stops pulsing; only Init starts the chain again.
            m_bpmTweener.Kill();
        }

        private void OnDestroy()
        {
            m_nodeContainer = null;
            if (m_bpmTweener != null)
            {
                m_bpmTweener.Kill();
            }

            m_bpmTweener = null;

            m_nodeContainer = null;
        }


        void Update()
        {
            if (m_nodeContainer == null)
            {
                return;
            }
            if (ContainerObject == null)
            {
                return;
            }

            m_maxScale = m_nodeContainer.Data.GetContainerScale();

            UpdateScale();

            if (Scale < m_maxScale)
            {
                // Rotation rate is OrigProdSpeed / ProdSpeed: original 2 and current 4 gives 0.5,
                // half the base speed; ProdSpeed 0 stops rotation.
                m_rotSpeedModifier = m_nodeContainer.Data.ProdSpeed > 0
                    ? (m_nodeContainer.Data.OrigProdSpeed / m_nodeContainer.Data.ProdSpeed)
                    : 0;
                ContainerObject.transform.Rotate(Vector3.up * Time.deltaTime *
                                           GraphicManager.Instance.ContainerRotateSpeed * m_rotSpeedModifier);
            }
        }

        private void UpdateScale(bool _force = false)
        {
            if (m_blockAutoScale)
            {
                return;
            }
            // With no space or no maximum the previous scale stays as it was; negative space sets
            // the target to 0.
            if (m_nodeContainer.Data.Space == 0 || m_maxScale <= 0.0F)
            {
                return;
            }
            if (m_nodeContainer.Data.Space > 0)
            {
                Scale = (m_nodeContainer.VirusCount / m_nodeContainer.Data.Space) * m_maxScale;
            }
            else
            {
                Scale = 0;
            }
            m_smoothScale = _force ? Scale : Mathf.SmoothDamp(m_smoothScale, Scale, ref m_scaleVelocity, GraphicManager.Instance.ContainerScaleSmoothTime);
            m_smoothScale = Mathf.Clamp(m_smoothScale, 0F, m_maxScale);

            // m_smoothScale is the Lerp factor: with minimum 0.2, maximum 1 and m_smoothScale 0.5
            // the object scale is 0.6; Mathf.Lerp clamps the factor to 0..1.
            float scale = Mathf.Lerp(GraphicManager.Instance.ContainerMinScale, GraphicManager.Instance.ContainerMaxScale, m_smoothScale);

            if (float.IsNaN(scale))
            {
                scale = 0;
            }
            ContainerObject.SetActive(scale > GraphicManager.Instance.ContainerMinDisplayScale);
            ContainerObject.transform.localScale = Vector3.one * scale;


            ContainerRenderer.material.SetFloat("_Fill", m_maxScale - scale);
            

            if (PaintObject)
            {
                PaintObject.transform.localScale = Vector3.one *
                                                   GraphicManager.Instance.PaintCookieScale * scale;
            }
        }
#region BLOCK_SCALE

        /// <summary>
        /// True while a beat punch plays; set in the tween's OnStart and cleared in
        /// RestartTriggerBeat, Init and Quit.
        /// </summary>
        private bool m_blockAutoScale;
#endregion BLOCK_SCALE
    }
}
