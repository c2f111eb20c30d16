// Stands in for EasyTouch's gesture data (HedgehogTeam.EasyTouch.Gesture): filled in by whoever raises the event.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class Gesture
	{
		public Vector2 position;
		public EasyTouch.SwipeDirection swipe;
		public float swipeLength;
		public float deltaPinch;
		public GameObject pickedObject;
		public bool isOverGui;

		public GameObject GetCurrentPickedObject()
		{
			return pickedObject;
		}

		public bool IsOverUIElement()
		{
			return isOverGui;
		}
	}
}
