using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace SydaNex
{
    /// <summary>
    /// A Canvas Scaler component which assumes a target Dots Per Inch (DPI) to scale up the UI rendering.
    /// </summary>
    ///
    /// <remarks>
    /// This Canvas Scaler component creates UI elements that maintain their size regardless of the detected screen DPI.
    /// Screens with a higher DPI have more pixels, so pixels per UI unit is increased on higher DPI screens thereby
    /// maintaining the visual size of the UI.
    ///
    /// This script also scales all UI according to the device's physical size, so all controls are the
    /// same size no matter which device you play on, at least physical objects previously measured.
    ///
    /// This component supports World canvases by having a dynamic pixels per unit setting.
    /// </remarks>
    ///
    /// <seealso cref="UnityEngine.UI.CanvasScaler"/>
    [AddComponentMenu("Layout/Canvas Scaler", 101)]
    [ExecuteAlways]
    [RequireComponent(typeof(Canvas))]
    public class IECanvasScaler : UIBehaviour
    {
        public enum Unit
        {
            Centimeters,
            Millimeters,
            Inches,
            Points,
            Picas,
        }

        /// <summary>
        /// The Canvas which is being scaled.
        /// </summary>
        [NonSerialized] public Canvas m_Canvas;

        [Tooltip("If a sprite has this 'Pixels Per Unit' setting, then one pixel in the sprite will cover one unit in the UI.")]
        [SerializeField]
        protected float m_ReferencePixelsPerUnit = 100;

        [Tooltip("Scales all UI elements in the Canvas by this factor.")]
        [SerializeField]
        protected float m_ScaleFactor = 1;

        [SerializeField]
        protected float m_BaselineWidthMm = 500;

        [FormerlySerializedAs("m_ScalePercentPer100Mm")]
        [SerializeField]
        protected float m_ScalePer100Mm = 0.275f;

        [Tooltip("The physical unit to specify positions and sizes in.")]
        [SerializeField]
        protected Unit m_PhysicalUnit = Unit.Points;

        [SerializeField]
        [Tooltip("The DPI to assume if the screen DPI is not known.")]
        protected float m_FallbackScreenDPI = 96;

        [SerializeField]
        [Tooltip("The pixels per inch to use for sprites that have a 'Pixels Per Unit' setting that matches the 'Reference Pixels Per Unit' setting.")]
        protected float m_DefaultSpriteDPI = 96;

        [SerializeField]
        [Tooltip("The amount of pixels per unit to use for dynamically created bitmaps in the UI, such as Text.")]
        protected float m_DynamicPixelsPerUnit = 1;


        // If a sprite has this 'Pixels Per Unit' setting, then one pixel in the sprite will cover one unit in the UI.
        [NonSerialized] private float m_PrevReferencePixelsPerUnit = 100;

        protected IECanvasScaler()
        {}

        protected override void OnEnable()
        {
            base.OnEnable();

            m_Canvas = GetComponent<Canvas>();
            Handle();
        }
        #if UNITY_EDITOR
        protected override void OnValidate()
        {
            base.OnValidate();
        }
        #endif

        protected override void OnDisable()
        {
            SetScaleFactor(1);
            SetReferencePixelsPerUnit(100);

            base.OnDisable();
        }

        /// <summary>
        /// Handle screen dimension or canvas pixel perfect modifications
        /// </summary>
        protected virtual void Update()
        {
            #if UNITY_EDITOR
            if (Application.isPlaying)
            #endif
                Handle();
        }

        protected virtual void Handle()
        {
            if (m_Canvas == null || !m_Canvas.isRootCanvas)
                return;

            if (m_Canvas.renderMode == RenderMode.WorldSpace)
                HandleWorldCanvas();
            else
                HandleConstantPhysicalSize();
        }

        protected virtual void HandleWorldCanvas()
        {
            SetScaleFactor(m_DynamicPixelsPerUnit);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected virtual void HandleConstantPhysicalSize()
        {
            float currentDpi = Screen.dpi;
            float dpi = (currentDpi == 0 ? m_FallbackScreenDPI : currentDpi);
            float targetDPI = 1;

            switch (m_PhysicalUnit)
            {
                case Unit.Centimeters: targetDPI = 2.54f; break;
                case Unit.Millimeters: targetDPI = 25.4f; break;
                case Unit.Inches:      targetDPI = 1; break;
                case Unit.Points:      targetDPI = 72; break;
                case Unit.Picas:       targetDPI = 6; break;
            }


            SetScaleFactor(dpi / targetDPI);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit * targetDPI / m_DefaultSpriteDPI);
        }

        protected void SetScaleFactor(float scaleFactor)
        {
            float screenDpi = Screen.dpi == 0 ? m_FallbackScreenDPI : Screen.dpi;
            Vector2 size = m_Canvas.pixelRect.size / screenDpi * 25.4f;

            Debug.Log($"Size: {size}");
            float scaleOfSize = (m_ScalePer100Mm / 100 * (size.x - m_BaselineWidthMm) + 1);
            scaleOfSize = Mathf.Clamp(scaleOfSize, 0.1f, 2);

            Debug.Log($"Size Scale Factor: {scaleOfSize}");
            m_Canvas.scaleFactor = scaleFactor * scaleOfSize;
        }

        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            if (referencePixelsPerUnit == m_PrevReferencePixelsPerUnit)
                return;

            m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
            m_PrevReferencePixelsPerUnit = referencePixelsPerUnit;
        }
    }
}
