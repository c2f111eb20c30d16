using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// Rotates a UI root toward the pointer, around the rotation it had at Start.
    /// </summary>
    public class TiltUI : MonoBehaviour
    {
        public float Amplitude      = 10f;
        public float Smoothing      = 1f;

        public bool RotateInWorldSpace;
        public RectTransform UIRoot;

        Quaternion m_initialRotation;
        Vector2    m_centerOffset;
        Quaternion m_targetRotation;

        #region MONOBEHAVIOUR
        void Start()
        {
            m_initialRotation = RotateInWorldSpace ? UIRoot.rotation : UIRoot.localRotation;
        }

        void Update()
        {
            if (!Game.Instance.IsPlaying())
            {
                return;
            }

            UpdateTilt();
        }
        #endregion

        void UpdateTilt()
        {
            m_centerOffset.x = Input.mousePosition.x / Screen.width;
            m_centerOffset.y = Input.mousePosition.y / Screen.height;
            // Maps the pointer from screen fractions 0..1 to -1..1 from the center. At the right
            // edge x is 1, which gives a yaw of -Amplitude degrees.
            m_centerOffset = (m_centerOffset - Vector2.one * 0.5f) * 2f;

            m_targetRotation = m_initialRotation * Quaternion.Euler(m_centerOffset.y * Amplitude, -m_centerOffset.x * Amplitude, 0f);
            // The factor grows with Smoothing and frame time. At 0 the result is the target, and
            // at 1 it is the current rotation in the same space, so a larger Smoothing moves more
            // slowly.
            Quaternion rotationResult = Quaternion.Lerp(m_targetRotation, RotateInWorldSpace ? UIRoot.rotation : UIRoot.localRotation, Smoothing * Time.deltaTime);

            if (RotateInWorldSpace)
            {
                UIRoot.rotation = rotationResult;
            }
            else
            {
                UIRoot.localRotation = rotationResult;
            }
        }
    }
}
