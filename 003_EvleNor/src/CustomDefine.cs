/*
 * At start, enables one of two global shader keywords and disables the other, chosen by WebGLTest.
 */
using UnityEngine;

public class CustomDefine : MonoBehaviour
{
	public bool WebGLTest;

	// Use this for initialization
	void Start () {
		if(WebGLTest)
		{
			Shader.EnableKeyword("WEBGL_TEST_ON");
			Shader.DisableKeyword("WEBGL_TEST_OFF");
		}
		else
		{
			Shader.EnableKeyword("WEBGL_TEST_OFF");
			Shader.DisableKeyword("WEBGL_TEST_ON");
		}
	}
}
