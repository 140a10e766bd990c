using System;

namespace EvleNor
{
    /// <summary>
    /// Serializable, so saved data may hold the ordinal. Append new members rather than reorder.
    /// </summary>
    [Serializable]
    public enum TargetPlatform
    {
        Windows,
        Osx,
        Android,
        Ios,
        Editor,
        WebGL
    }

    /// <summary>
    /// Serialized by ordinal too, so keep this order.
    /// </summary>
    [Serializable]
    public enum ReleaseType {
        Production,
        Development
    }
}
