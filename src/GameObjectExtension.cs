/*
 * Finds components in a GameObject hierarchy by depth-first search, checking the root before each
 * child subtree in order and returning the first match. It also fetches a component's
 * RectTransform.
 */
using UnityEngine;

public static class GameObjectExtension
{
	public static TType GetComponentInChildrenAll<TType> (GameObject _objRoot) where TType: Component
	{
		var objReternComponent = _objRoot.GetComponent<TType> ();

		if (objReternComponent != null)
		{
			return objReternComponent;
		}
		Transform xforTransform = _objRoot.transform;
		int nChildCount = xforTransform.childCount;
		for (int i = 0; i < nChildCount; i++)
		{
			// Children are searched in index order, so a deeper match under an earlier child wins
			// over a shallower one under a later child.
			objReternComponent = GetComponentInChildrenAll<TType> (xforTransform.GetChild(i).gameObject);
			if (null != objReternComponent)
			{
				break;
			}
		}
		return objReternComponent;
	}

	public static RectTransform rectTransform(this Component _component)
	{
		return _component.GetComponent<RectTransform>();
	}
}
