using UnityEngine;

public class ChangeLightProbes : MonoBehaviour
{
	public float updateFrequency = 1.0f;			// How often to update the light probes - NOTE expensive operation to do every frame
	public int globalShaderLOD = 1000;				// Which LOD to enable
	
	Color startAmbient;								// Storage for old ambient lighting so that we can restore when we exit play mode
	
	float[] coefficients;							// Values used for light probe calculations
	float[] originalCoefficents;					// Store ambient light contribution to light probes so we can add the avatar lighting
	Color currentAmbient;
	
	/// <summary>
	/// Equals 2 times the square root of pi, the factor used when adding a constant colour to the
	/// first spherical harmonic coefficient.
	/// </summary>
	float k2SqrtPI = 3.5449078f;					// Needed for ambient when overriding light probes
	/// <summary>
	/// Each probe stores 9 spherical harmonic coefficients for each of 3 colour channels, giving
	/// 27.
	/// </summary>
	int coefficentsPerProbe = 27;					// Each light probe sets this many coefficents that are used to caluate ambient lighting
	
	public float lightProbeAdjustment;
	
	// Use this for initialization
	void Start () {
		// Saved so the scene ambient can be put back when play mode ends.
		startAmbient = RenderSettings.ambientLight; // Save scene ambient so that we can restore it when we exit play mode
		
		// Create instance of light probes so that we can update them while in play mode - they will not update from vertex lights in play mode without this step
		LightmapSettings.lightProbes = Instantiate(LightmapSettings.lightProbes) as LightProbes;
		
		// First call comes after 1 second, then every updateFrequency seconds.
		InvokeRepeating("UpdateLightProbes", 1.0f, updateFrequency); // Update light probes every updateFrequency seconds
	}
	
	// Helper function to add ambient lighting to light probes - because we have changed the light probes
	// to contain the nearby vertex lighting so that it applies to the avatar as well, we have destroyed 
	// the contribution from ambient light so we need to reset this.
	void AddSHAmbientLightAdd(Color color, float[] coefficients, int index)
	{
		// The index selects the red coefficient. The green and blue ones follow at index+1 and
		// index+2.
		coefficients[index]	  = originalCoefficents[index]   + color.r * k2SqrtPI;
		coefficients[index+1] = originalCoefficents[index+1] + color.g * k2SqrtPI;
		coefficients[index+2] = originalCoefficents[index+2] + color.b * k2SqrtPI;
	}
	
	public void UpdateLightProbes()
	{
		Color currentAmbient = new Color(0.0f, 0.0f, 0.0f);
	}
	
	
}
