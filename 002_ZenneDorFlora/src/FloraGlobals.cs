/*
 * Holds global tuning values for flora detail rendering and passes their changes on. Each setter
 * records which value changed in a flag set, but nothing reacts until ChangeCheck is called. That
 * call hands the collected flags to the subscribed handler and then clears them. The static
 * FloraGlobals subscribes its own handler to the current settings instance. From the flags it
 * picks which refresh callbacks to raise, and it pushes all four values to one global shader
 * vector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenneDor.Flora
{
    [Serializable]
    public class FloraGlobalData
    {
        public const bool TreesEnabled = false;
        /// <summary>
        /// Collects flags from every setter call since the last ChangeCheck. It is excluded from
        /// serialization, so a deserialized instance starts with no pending changes.
        /// </summary>
        [NonSerialized]
        protected FloraGlobalChangedFlags m_changedFlags;
        public Action<FloraGlobalChangedFlags> onChangeCheck;
        private float m_CameraCellDistanceModifier = 1f;
        private int m_cameraCellGlobalSubdivisionModifier;
        private float m_objectGlobalDensityModifier = 1f;
        private float m_objectGlobalDistanceModifier = 1f;

        /// <summary>
        /// Copies the four values and any pending flags, but not onChangeCheck, so the copy has no
        /// subscriber until it is assigned to FloraGlobals.Settings.
        /// </summary>
        public FloraGlobalData(FloraGlobalData other)
        {
            m_CameraCellDistanceModifier = other.m_CameraCellDistanceModifier;
            m_cameraCellGlobalSubdivisionModifier = other.m_cameraCellGlobalSubdivisionModifier;
            m_objectGlobalDensityModifier = other.m_objectGlobalDensityModifier;
            m_objectGlobalDistanceModifier = other.m_objectGlobalDistanceModifier;
            m_changedFlags = other.m_changedFlags;
        }

        /// <summary>
        /// Raises the handler even when no flag is set, then resets the flags so the same change is
        /// not reported twice.
        /// </summary>
        public void ChangeCheck()
        {
            onChangeCheck?.Invoke(m_changedFlags);
            m_changedFlags = 0;
        }

        public float ObjectGlobalDistanceModifier
        {
            get => m_objectGlobalDistanceModifier;
            set
            {
                // Any difference at all sets the flag, and the new value is stored either way.
                if (Math.Abs(m_objectGlobalDistanceModifier - value) > 0)
                    m_changedFlags |= FloraGlobalChangedFlags.ObjectGlobalDistanceModifier;
                m_objectGlobalDistanceModifier = value;
            }
        }

        public int CameraCellGlobalSubdivisionModifier
        {
            get => m_cameraCellGlobalSubdivisionModifier;
            set
            {
                if (m_cameraCellGlobalSubdivisionModifier != value)
                    m_changedFlags |= FloraGlobalChangedFlags.CameraCellGlobalSubdivisionModifier;
                m_cameraCellGlobalSubdivisionModifier = value;
            }
        }

        /// <summary>
        /// This property reads and writes the camera-cell distance field and raises the
        /// CameraCellDistanceModifier flag.
        /// </summary>
        public float TerrainTileGlobalDistanceModifier
        {
            get => m_CameraCellDistanceModifier;
            set
            {
                if (Math.Abs(m_CameraCellDistanceModifier - value) > 0)
                    m_changedFlags |= FloraGlobalChangedFlags.CameraCellDistanceModifier;
                m_CameraCellDistanceModifier = value;
            }
        }

        public FloraGlobalData()
        {
        }

        public float ObjectGlobalDensityModifier
        {
            get => m_objectGlobalDensityModifier;
            set
            {
                if (Math.Abs(m_objectGlobalDensityModifier - value) > 0)
                    m_changedFlags |= FloraGlobalChangedFlags.ObjectGlobalDensityModifier;
                m_objectGlobalDensityModifier = value;
            }
        }
    }

    public static class FloraGlobals
    {
        private static FloraGlobalData s_Settings = new FloraGlobalData();

        static FloraGlobals()
        {
            // Attaches the handler to the default instance, so changes made before Settings is
            // ever assigned are still handled.
            s_Settings.onChangeCheck += ChangeCheck;
        }
        private static List<CoreCommonFloraData> s_DetailData = new List<CoreCommonFloraData>();

        public static Action onRefreshDetailTerrainTile;
        public static Action onRefreshDetailObject;

        public static FloraGlobalData Settings
        {
            get => s_Settings;
            set
            {
                // The handler moves from the old instance to the new one so that only one instance
                // drives refreshes. Assigning the same instance keeps its single subscription, and
                // assigning null throws here.
                if (s_Settings != value)
                {
                    s_Settings.onChangeCheck -= ChangeCheck;
                    value.onChangeCheck += ChangeCheck;
                }

                s_Settings = value;
            }
        }

        public static List<CoreCommonFloraData> DetailData => s_DetailData;

        public static void SetShaderGlobals()
        {
            // The shader reads x as the camera-cell distance, y as the subdivision count converted
            // to float, z as density and w as object distance.
            var globals = new Vector4(Settings.TerrainTileGlobalDistanceModifier,
                Settings.CameraCellGlobalSubdivisionModifier, Settings.ObjectGlobalDensityModifier,
                Settings.ObjectGlobalDistanceModifier);
            Shader.SetGlobalVector("_PW_DetailGlobals", globals);
        }

        public static void RefreshDetailObject()
        {
            onRefreshDetailObject?.Invoke();
        }

        public static void RefreshDetailTerrainTile()
        {
            onRefreshDetailTerrainTile?.Invoke();
        }


        public static void ChangeCheck(FloraGlobalChangedFlags changedFlags)
        {
            // Camera-cell changes also refresh objects, while object-only changes skip terrain
            // tiles. For example, changing density from 1 to 0.5 gives flag value 4, which
            // refreshes objects and then sets the shader vector. Refreshes always run before the
            // shader vector is updated, and with no flags set nothing happens.
            if (changedFlags.HasFlag(FloraGlobalChangedFlags.CameraCellDistanceModifier) ||
                changedFlags.HasFlag(FloraGlobalChangedFlags.CameraCellGlobalSubdivisionModifier))
            {
                RefreshDetailTerrainTile();
                RefreshDetailObject();
                SetShaderGlobals();
            }
            else if (changedFlags.HasFlag(FloraGlobalChangedFlags.ObjectGlobalDensityModifier) ||
                     changedFlags.HasFlag(FloraGlobalChangedFlags.ObjectGlobalDistanceModifier))
            {
                RefreshDetailObject();
                SetShaderGlobals();
            }
            else if (changedFlags.HasFlag(FloraGlobalChangedFlags.ObjectGlobalDistanceModifier))
            {
                SetShaderGlobals();
            }
        }
    }

    /// <summary>
    /// Each member is a distinct bit, so the setters can combine several flags into one value.
    /// </summary>
    [Flags]
    public enum FloraGlobalChangedFlags
    {
        CameraCellDistanceModifier = 1 << 0,
        CameraCellGlobalSubdivisionModifier = 1 << 1,
        ObjectGlobalDensityModifier = 1 << 2,
        ObjectGlobalDistanceModifier = 1 << 3,
    }

    public enum FloraTerrainType
    {
        UnityTerrain = 0,
        ExternalMap = 1,
    }
}
