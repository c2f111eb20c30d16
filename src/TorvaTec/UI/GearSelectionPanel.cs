using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using GarneRa.utility;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// Lists the player's gear, one button per gear named Gear_(gear id) with its name and count;
	/// a tap selects that gear for the level and a second tap deselects it.
	/// </summary>
	public class GearSelectionPanel : MonoBehaviour
	{
		public Transform GearList;
		public TextMeshProUGUI SelectedLabel;

		private readonly List<Button> m_items = new List<Button>();
		private readonly List<int> m_itemGearIds = new List<int>();
		private int m_selectedGearId = -1;

		/// <summary>
		/// The selected gear, or null when none is selected or the player has none of it left.
		/// </summary>
		public GearData GetCurrentSelectedGear()
		{
			if (!Game.Instance.Player.PersistentData.Gears.ContainsKey(m_selectedGearId))
			{
				return null;
			}
			return GachaManager.Instance.GearPool[m_selectedGearId];
		}

		private void OnEnable()
		{
			int numItems = 0;
			foreach (KeyValuePair<int, ObscuredInt> gear in Game.Instance.Player.PersistentData.Gears)
			{
				if (numItems == m_items.Count)
				{
					int index = numItems;
					Button newItem = Utils.InstantiateFromResource<Button>("UIPrefabs/UIStatePanels/SubPanels/GearItem", GearList, string.Empty);
					newItem.onClick.AddListener(() => SelectGear(m_itemGearIds[index]));
					m_items.Add(newItem);
					m_itemGearIds.Add(-1);
				}
				Button item = m_items[numItems];
				item.name = "Gear_" + gear.Key;
				item.GetComponent<TextMeshProUGUI>().text = ScriptLocalization.Get(GachaManager.Instance.GearPool[gear.Key].Name) + " x" + (int) gear.Value;
				item.gameObject.SetActive(true);
				m_itemGearIds[numItems] = gear.Key;
				numItems++;
			}
			for (int i = numItems; i < m_items.Count; i++)
			{
				m_items[i].gameObject.SetActive(false);
			}
			UpdateSelectedLabel();
		}

		private void SelectGear(int _gearId)
		{
			MasterAudio.PlaySoundAndForget("ui_select_level");
			m_selectedGearId = m_selectedGearId == _gearId ? -1 : _gearId;
			UpdateSelectedLabel();
		}

		private void UpdateSelectedLabel()
		{
			GearData gear = GetCurrentSelectedGear();
			SelectedLabel.text = gear == null ? string.Empty : ScriptLocalization.Get(gear.Name);
		}
	}
}
