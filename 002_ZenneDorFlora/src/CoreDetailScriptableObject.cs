/*
 * Holds the settings for one flora detail layer as a Unity asset: the mesh and materials to draw,
 * distance and fade limits, colours, placement density, scale, rotation, noise, slope and height
 * options, and debug drawing options. Most values live in protected serialized fields, each
 * exposed by a public property whose getter and setter read and write that field directly, with no
 * checks or side effects. A second group of public fields sits alongside these and is stored by
 * Unity on its own, not tied to any property. One value, the squared-distance field, is kept only
 * in memory and is not saved with the asset.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using ZenneDor.Flora;

namespace ZenneDor.Flora
{
    /// <summary>
    /// As a ScriptableObject asset, one loaded instance is shared by everything that references it,
    /// so a setter call at runtime is seen by all of those users at once.
    /// </summary>
    [System.Serializable]
    public class CoreDetailScriptableObject : ScriptableObject
    {
        #region --Fields--
        [SerializeField]
        protected Mesh m_mesh;
        /// <summary>
        /// Starts as a one-slot array whose slot is null, so Length is already 1 before any
        /// material is assigned; code reading it must allow a null entry.
        /// </summary>
        [SerializeField]
        protected Material[] m_mat = new Material[1];

        /// <summary>
        /// Placeholder until renamed; the Name setter accepts null or empty strings unchanged.
        /// </summary>
        [SerializeField]
        protected string m_name = "Un Named";

        [SerializeField]
        protected CoreCommonFloraData.SourceDataType m_sourceDataType;

        [SerializeField]
        protected bool m_disableDraw;
        [SerializeField]
        protected int m_drawBias;
        /// <summary>
        /// Defaults give an in-distance of 0, an in-fade of 0.001, an out-distance of 50 and an
        /// out-fade of 5; nothing in this class checks that these are ordered or non-negative.
        /// </summary>
        [SerializeField]
        protected float m_InDistance;
        [SerializeField]
        protected float m_InFadeDistance = 0.001f;
        [SerializeField]
        protected float m_OutDistance = 50;
        [SerializeField]
        protected float m_OutFadeDistance = 5;

        #region CoreCommonFloraData

        /// <summary>
        /// Both colours start as mid grey (0.5, 0.5, 0.5) with zero alpha.
        /// </summary>
        [SerializeField]
        protected Color m_colorA = new Color(0.5f, 0.5f, 0.5f, 0f);
        [SerializeField]
        protected Color m_colorB = new Color(0.5f, 0.5f, 0.5f, 0f);
        /// <summary>
        /// EaseInOut(0, 0, 1, 1) maps 0 to 0 and 1 to 1 with flat tangents at both ends, so it
        /// evaluates to 0.5 at 0.5 and changes slowest near 0 and 1; the scale-by-alpha curve uses
        /// the same default.
        /// </summary>
        [SerializeField]
        protected AnimationCurve m_colorTransition = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField]
        protected float m_colorRandomization = 0.5f;

        [SerializeField]
        protected int m_randomSeed;

        /// <summary>
        /// The Zprime values are four independent settings; nothing here requires a shader when the
        /// flag is true or ties the max distance to the out-distance.
        /// </summary>
        [SerializeField]
        protected bool m_Zprime;
        [SerializeField]
        protected float m_ZprimeMaxDistance;
        [SerializeField]
        protected int m_ZprimeDrawBias;
        [SerializeField]
        protected Shader m_ZprimeShader;

        /// <summary>
        /// Stored as an int defaulting to 32, while the public InstanceDensity field is a float;
        /// they are separate storage and neither updates the other.
        /// </summary>
        [SerializeField]
        protected int m_density = 32;
        [SerializeField]
        protected float m_maxJitter = 1;
        [SerializeField]
        protected UnityEngine.Rendering.ShadowCastingMode m_shadowMode;

        /// <summary>
        /// Default scale range is 0.5 to 1.5; the setters do not enforce min not exceeding max, so
        /// swapped values are kept as given.
        /// </summary>
        [SerializeField]
        protected float m_scaleRangeMin = 0.5f;
        [SerializeField]
        protected float m_scaleRangeMax = 1.5f;
        [SerializeField]
        protected AnimationCurve m_scaleByAlpha = AnimationCurve.EaseInOut(0, 0, 1, 1);
        
        [SerializeField]
        protected float m_randomRotationRange = 1f;
        [SerializeField]
        protected int m_sourceDataIndex;
        [SerializeField]
        protected float m_forwardAngleBias;

        [SerializeField]
        protected bool m_useAdvancedRotations = false;
        [SerializeField]
        protected float m_alignToUp = 0;

        [SerializeField]
        protected CoreDetailObjectData.SlopeType m_slopeType;

        [SerializeField]
        protected float m_alignForwardToSlope = 0;

        /// <summary>
        /// Linear(0, 1, 1, 1) is flat at 1 across 0 to 1, so until edited it returns 1 at every
        /// point there, for example 1 at 0.5; the height curve has the same default.
        /// </summary>
        [SerializeField]
        protected AnimationCurve m_scaleBySlope = AnimationCurve.Linear(0, 1, 1, 1);
        [SerializeField]
        protected bool m_useNoise = false;
        /// <summary>
        /// Defaults are an alpha threshold of 0.1 and a noise scale of 0.05, with contrast 1 and
        /// offset 0.
        /// </summary>
        [SerializeField]
        protected float m_alphaThreshold = 0.1f;
        [SerializeField]
        protected float m_noiseScale = 0.05f;
        [SerializeField]
        protected float m_noiseMaskContrast = 1;
        [SerializeField]
        protected float m_noiseMaskOffset = 0;
        [SerializeField]
        protected bool m_invertNoise = false;
        [SerializeField]
        protected AnimationCurve m_scaleByHeight = AnimationCurve.Linear(0, 1, 1, 1);
        [SerializeField]
        protected bool m_useHeight;
        [SerializeField]
        protected bool m_useSlope;

        /// <summary>
        /// Debug drawing starts with black colour, spawn-location drawing off and a cell size of 0.
        /// </summary>
        [SerializeField]
        protected Color m_debugColor = Color.black;
        [SerializeField]
        protected bool m_drawCPUSpawnLocations;
        [SerializeField]
        protected float m_debugCellSize;
        [SerializeField]
        protected float m_boundsHeightMultiplier = 1;
        /// <summary>
        /// Padding defaults to 2 and subdivision to 8; both are ints with no lower bound checked
        /// here, so 0 or negative values pass through unchanged.
        /// </summary>
        [SerializeField]
        protected int m_padding = 2;
        [SerializeField]
        protected int m_subCellDivision = 8;
        /// <summary>
        /// NonSerialized keeps this value out of the asset file, so after loading it holds its
        /// initializer value of 1 until MaxDistSQR is set again, and any value set at runtime is
        /// lost on reload.
        /// </summary>
        [NonSerialized]
        protected float m_maxDistSQR = 1;

        /// <summary>
        /// Public fields from here on are serialized by Unity because they are public,
        /// independently of the protected fields above; some hold the same kinds of data (mesh,
        /// materials, curves, seed, shadow mode, slope type) but no property in this class reads or
        /// writes them.
        /// </summary>
        public Material[] Materials;
        public Mesh DetailMesh;
        public Color MaterialColorA;
        public Color MaterialColorB;
        public float ViewDistance;
        public float MaxCellDistance;
        public float ZprimeDistance;
        public float OCGJFONKLBJ;
        public float NKLKDOEPOHG;
        public int RenderQueueOffset;
        public Shader FNGGHKNMCHH;
        public Color DebugRayColor;
        public float LCOMPCMDLPM;
        public bool DrawDebugRays;
        public int SubCellsPerSide;
        public int CellMultiplier;
        public float InstanceDensity;
        public float CellBoundsScale;
        public int LayerIndex;
        public ShadowCastingMode ShadowCasting;
        public int BaseSeed;
        public CoreCommonFloraData.SourceDataType AlphaSource;
        public float JitterScale;
        public AnimationCurve WeightScaleCurve;
        public float RandomScaleMin;
        public float RandomScaleMax;
        public float MinScale;
        public bool NoiseEnabled;
        public float NoiseFrequency;
        public float NoiseFactorMultiplier;
        public float NoiseFactorOffset;
        public bool FlipNoise;
        public bool HeightScaleEnabled;
        public AnimationCurve HeightScaleCurve;
        public bool SlopeScaleEnabled;
        public AnimationCurve SlopeScaleCurve;
        public bool SlopeRotationEnabled;
        public CoreDetailObjectData.SlopeType SlopeSource;
        public float NormalToUpBlend;
        public float ForwardToDownhillBlend;
        public float RandomYawScale;
        public float YawOffset;
        public AnimationCurve InstanceValueCurve;
        public float InstanceValueNoise;

        #endregion
        #endregion
        #region --Methods--
        /// <summary>
        /// Every property below is a direct pass-through to its matching protected field: no
        /// validation, clamping or change notification happens on set.
        /// </summary>
        public Mesh Mesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }
        /// <summary>
        /// Returns the stored array itself, not a copy, so changing an element through the getter
        /// changes the asset's data; assigning replaces the whole array reference.
        /// </summary>
        public Material[] Mat
        {
            get { return m_mat; }
            set { m_mat = value; }
        }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public CoreCommonFloraData.SourceDataType SourceDataType
        {
            get { return m_sourceDataType; }
            set { m_sourceDataType = value; }
        }
        public bool DisableDraw
        {
            get { return m_disableDraw; }
            set { m_disableDraw = value; }
        }
        public int DrawBias
        {
            get { return m_drawBias; }
            set { m_drawBias = value; }
        }
        public float InDistance
        {
            get { return m_InDistance; }
            set { m_InDistance = value; }
        }
        public float InFadeDistance
        {
            get { return m_InFadeDistance; }
            set { m_InFadeDistance = value; }
        }
        public float OutDistance
        {
            get { return m_OutDistance; }
            set { m_OutDistance = value; }
        }
        public float OutFadeDistance
        {
            get { return m_OutFadeDistance; }
            set { m_OutFadeDistance = value; }
        }

        #region CoreCommonFloraData

        public Color ColorA
        {
            get { return m_colorA; }
            set { m_colorA = value; }
        }
        public Color ColorB
        {
            get { return m_colorB; }
            set { m_colorB = value; }
        }
        /// <summary>
        /// Curves are reference types, so editing the returned curve's keys alters the asset's
        /// curve without going through the setter.
        /// </summary>
        public AnimationCurve ColorTransition
        {
            get { return m_colorTransition; }
            set { m_colorTransition = value; }
        }
        public float ColorRandomization
        {
            get { return m_colorRandomization; }
            set { m_colorRandomization = value; }
        }

        /// <summary>
        /// Touches only the serialized seed; the public BaseSeed field is separate and unaffected.
        /// </summary>
        public int RandomSeed
        {
            get { return m_randomSeed; }
            set { m_randomSeed = value; }
        }

        public bool Zprime
        {
            get { return m_Zprime; }
            set { m_Zprime = value; }
        }
        public float ZprimeMaxDistance
        {
            get { return m_ZprimeMaxDistance; }
            set { m_ZprimeMaxDistance = value; }
        }
        /// <summary>
        /// Same pass-through behaviour as the other properties, written on one line.
        /// </summary>
        public int ZprimeDrawBias { get { return m_ZprimeDrawBias; } set { m_ZprimeDrawBias = value; } }
        public Shader ZprimeShader
        {
            get { return m_ZprimeShader; }
            set { m_ZprimeShader = value; }
        }

        public int Density
        {
            get { return m_density; }
            set { m_density = value; }
        }
        public float MaxJitter
        {
            get { return m_maxJitter; }
            set { m_maxJitter = value; }
        }
        /// <summary>
        /// Reads and writes only the serialized shadow mode; the public ShadowCasting field is
        /// independent.
        /// </summary>
        public UnityEngine.Rendering.ShadowCastingMode ShadowMode
        {
            get { return m_shadowMode; }
            set { m_shadowMode = value; }
        }

        public float ScaleRangeMin
        {
            get { return m_scaleRangeMin; }
            set { m_scaleRangeMin = value; }
        }
        public float ScaleRangeMax
        {
            get { return m_scaleRangeMax; }
            set { m_scaleRangeMax = value; }
        }
        public AnimationCurve ScaleByAlpha
        {
            get { return m_scaleByAlpha; }
            set { m_scaleByAlpha = value; }
        }

        public float RandomRotationRange
        {
            get { return m_randomRotationRange; }
            set { m_randomRotationRange = value; }
        }

        public int SourceDataIndex
        {
            get { return m_sourceDataIndex; }
            set { m_sourceDataIndex = value; }
        }
        public float ForwardAngleBias
        {
            get { return m_forwardAngleBias; }
            set { m_forwardAngleBias = value; }
        }
        public bool UseAdvancedRotations
        {
            get { return m_useAdvancedRotations; }
            set { m_useAdvancedRotations = value; }
        }
        public float AlignToUp
        {
            get { return m_alignToUp; }
            set { m_alignToUp = value; }
        }

        /// <summary>
        /// Backed by the serialized slope type only; the public SlopeSource field is not changed by
        /// this setter.
        /// </summary>
        public CoreDetailObjectData.SlopeType SlopeType
        {
            get { return m_slopeType; }
            set { m_slopeType = value; }
        }

        public float AlignForwardToSlope
        {
            get { return m_alignForwardToSlope; }
            set { m_alignForwardToSlope = value; }
        }
        public AnimationCurve ScaleBySlope
        {
            get { return m_scaleBySlope; }
            set { m_scaleBySlope = value; }
        }

        public bool UseNoise
        {
            get { return m_useNoise; }
            set { m_useNoise = value; }
        }
        public float AlphaThreshold
        {
            get { return m_alphaThreshold; }
            set { m_alphaThreshold = value; }
        }
        public float NoiseScale
        {
            get { return m_noiseScale; }
            set { m_noiseScale = value; }
        }
        public float NoiseMaskContrast
        {
            get { return m_noiseMaskContrast; }
            set { m_noiseMaskContrast = value; }
        }
        public float NoiseMaskOffset
        {
            get { return m_noiseMaskOffset; }
            set { m_noiseMaskOffset = value; }
        }
        public bool InvertNoise
        {
            get { return m_invertNoise; }
            set { m_invertNoise = value; }
        }
        public AnimationCurve ScaleByHeight
        {
            get { return m_scaleByHeight; }
            set { m_scaleByHeight = value; }
        }
        /// <summary>
        /// UseSlope and UseHeight appear in the opposite order to their fields, but each reads and
        /// writes its own field.
        /// </summary>
        public bool UseSlope
        {
            get { return m_useSlope; }
            set { m_useSlope = value; }
        }
        public bool UseHeight
        {
            get { return m_useHeight; }
            set { m_useHeight = value; }
        }

        public Color DebugColor
        {
            get { return m_debugColor; }
            set { m_debugColor = value; }
        }
        public bool DrawCPUSpawnLocations
        {
            get { return m_drawCPUSpawnLocations; }
            set { m_drawCPUSpawnLocations = value; }
        }
        public float DebugCellSize
        {
            get { return m_debugCellSize; }
            set { m_debugCellSize = value; }
        }

        public float BoundsHeightMultiplier
        {
            get { return m_boundsHeightMultiplier; }
            set { m_boundsHeightMultiplier = value; }
        }
        public int Padding
        {
            get { return m_padding; }
            set { m_padding = value; }
        }
        public int SubCellDivision
        {
            get { return m_subCellDivision; }
            set { m_subCellDivision = value; }
        }
        /// <summary>
        /// Because the backing field is not serialized, this setter is the only way it gets a value
        /// other than 1, and that value lasts only for the loaded instance.
        /// </summary>
        public float MaxDistSQR
        {
            get { return m_maxDistSQR; }
            set { m_maxDistSQR = value; }
        }
        #endregion
        #endregion
    }
}
