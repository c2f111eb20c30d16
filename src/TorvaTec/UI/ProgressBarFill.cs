using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace TorvaTec.UI
{
    /// <summary>
    /// Horizontal filled image whose fill is Value / MaxValue.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ProgressBarFill : MonoBehaviour
    {
        /// <summary>
        /// Overlay Image of the HpBar
        /// </summary>
        Image overlayImage;
        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>The max value.</value>
        public float MaxValue;
        float m_value;
        /// <summary>
        /// Gets or sets the direction in which the bar fills.
        /// </summary>
        /// <value>The fill direction.</value>
        public BarFillDirection BarFillDirection
        { 
            get; 
            set; 
        }
        
        /// <summary>
        /// Init the bar with the specified fill direction.
        /// </summary>
        /// <param name="_barfillDirection">Fill direction.</param>
        public void Init(BarFillDirection _barfillDirection)
        {
            BarFillDirection = _barfillDirection;

            // GetComponentInChildren also checks this object first, so it can return the required
            // Image on this object itself.
            overlayImage = GetComponentInChildren<Image>();
            overlayImage.type = Image.Type.Filled;
            overlayImage.fillMethod = Image.FillMethod.Horizontal;
            overlayImage.fillAmount = 1.0f;
            // Init must run before Value is set, otherwise overlayImage is null.
            if (BarFillDirection == BarFillDirection.Left)
                overlayImage.fillOrigin = 1;
            else if (BarFillDirection == BarFillDirection.Right)
                overlayImage.fillOrigin = -1;
         }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public float Value
        { 
            // The getter returns the rounded value, but the fill uses the exact value. For
            // example, 2.4 reads back as 2.
            get { return Mathf.Round(m_value); }
            set
            {
                m_value = value;
                SetFillAmount(m_value);
            }
        }

        /// <summary>
        /// Sets the fill amount.
        /// </summary>
        /// <param name="_progress">Progress.</param>
        private void SetFillAmount(float _progress)
        {
            // MaxValue of 0 makes this infinite or NaN. fillAmount is clamped to 0..1 by Unity.
            overlayImage.fillAmount = _progress / MaxValue;
        }
    }
}
