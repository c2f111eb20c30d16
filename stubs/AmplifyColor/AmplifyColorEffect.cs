// Stands in for the Amplify Color plug-in (AmplifyColorEffect): the camera effect keeps its colour grading texture and whether it is enabled, and draws nothing.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public Texture LutTexture;
}
