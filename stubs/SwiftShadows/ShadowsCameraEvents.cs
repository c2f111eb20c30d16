// Stands in for the SwiftShadows plug-in (LostPolygon.SwiftShadows): the camera component keeps whether it is enabled and draws nothing.
using UnityEngine;

namespace LostPolygon.SwiftShadows
{
	public class ShadowsCameraEvents : MonoBehaviour
	{
	}
}
