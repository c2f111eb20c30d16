/*
 * Base node component that derived classes set up through its protected methods. InitDataObject
 * loads either a barrier or a base NodeData from Resources as a child object and links the data
 * back to this node. InitUi takes a UI panel from the pool, fixes it at the node's origin and
 * initializes its NodeUI. Selection and marking calls pass straight to NodeUI, and OnDestroy
 * destroys both the UI and the data objects.
 */
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

namespace TorvaTec
{
	public class Node : MonoBehaviour
	{
		public NodeConnectionHandler ConnectionHandler;
		public NodeUI NodeUI;

		public float X { get { return transform.position.x; } }
		public float Z { get { return transform.position.z; } }
		public Vector3 Position { get { return transform.position; } }

		public bool Ready { get; set; }
		public NodeData Data { get; set; }

		protected void InitDataObject(bool _barrier)
		{
			var _resourcePath = "Playfield/Data/NodeData_";
			// The resource name is the shared path plus "Barrier" or "Base", chosen by _barrier.
			Data = _barrier ? GarneRa.utility.Utils.InstantiateFromResource<NodeData>(_resourcePath + "Barrier", transform)
							: GarneRa.utility.Utils.InstantiateFromResource<NodeData>(_resourcePath + "Base", transform);

			Data.Node = this;
			Ready = false;

			if (Data == null)
				throw new System.ApplicationException("data not properly initalized!");
		}

		protected void InitUi()
		{
			// The panel comes from the playfield's UI pool; after being parented, it sits at the
			// node's own position.
			var _uiPanel = Game.Instance.Playfield.ObjectManager.UIPool.Spawn("CityUI");
			_uiPanel.SetParent(transform);
			_uiPanel.transform.localPosition = Vector3.zero;

			NodeUI = _uiPanel.GetComponentInChildren<NodeUI>();
			NodeUI.Init(this);
			NodeUI.Label.color = Color.grey;
		}

		public virtual void OnDestroy()
		{
			Destroy(NodeUI.gameObject);
			NodeUI = null;

			// Unity's bool conversion is false for a null or already-destroyed object, so the Data
			// cleanup is skipped in those cases.
			if (!Data)
				return;

			Destroy(Data.gameObject);
			Data = null;
		}

		public void Select(bool _select)
		{
			NodeUI.Select(_select, Color.white);
		}

		public void Select(bool _select, Color _color)
		{
			NodeUI.Select(_select, _color);
		}

		public void Mark(bool _mark, Color _color)
		{
			NodeUI.Mark(_mark, _color);
		}

		public bool IsSelected()
		{
			return NodeUI.IsSelected();
		}

		public bool IsMarked()
		{
			return NodeUI.IsMarked();
		}
	}
}
