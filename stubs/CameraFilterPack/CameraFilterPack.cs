// Stand-in for the Camera Filter Pack image-effects plug-in: the filter components keep the settings the code
// sets on them and apply no effect.
using UnityEngine;

public class CameraFilterPack_Vision_AuraDistortion : MonoBehaviour { public float Twist = 1f; }
public class CameraFilterPack_Blur_Focus : MonoBehaviour { public float _Size = 5f; }
public class CameraFilterPack_Vision_Blood_Fast : MonoBehaviour { public float HoleSize = 0.6f; }
public class CameraFilterPack_EyesVision_1 : MonoBehaviour { public float _EyeWave = 15f; }
public class CameraFilterPack_Blur_Bloom : MonoBehaviour { public float Amount = 4.5f; }
