/*
 * Holds one gear set: a list of cards, per-name card counts and display fields. ParseData builds
 * it from a text row, looking each card name up in GachaManager's card pool, which must be filled
 * first; Init builds it in code with an id from the shared counter. ToSeparatedString writes the
 * row back out for RandomGearCreator's data file.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;

namespace TorvaTec
{
    public class GearData
    {
        public static int UniqueIdCounter = 0;
        private const int DATA_ID = 0;
        private const int DATA_CATEGORY = 1;
        private const int DATA_NAME = 2;
        private const int DATA_RARITY = 3;
        private const int DATA_ICON_NAME = 4;
        private const int DATA_DESCRIPTION = 5;
        private const int DATA_NUM_CARDS = 6;
        private const int DATA_CARD_NAME = 7;
        public int Id { get; private set; }
        public int Category { get; private set; }
        public List<CardData> Gear { get; private set; }

        /// <summary>
        /// Counts duplicates by card name, e.g. cards A, A, B give {A: 2, B: 1}; filled only by
        /// ParseData.
        /// </summary>
        public Dictionary<string, int> CardCounts { get; private set; }
        public string Name { get; private set; }
        public string IconName { get; private set; }
        public string Description { get; private set; }
        public int Rarity { get; private set; }

        public void ParseData(String[] _gearData)
        {
            Id = int.Parse(_gearData[DATA_ID].Trim());
			Category = int.Parse(_gearData[DATA_CATEGORY].Trim());
            Name = _gearData[DATA_NAME].Trim();
            Rarity = int.Parse(_gearData[DATA_RARITY].Trim());
            IconName = _gearData[DATA_ICON_NAME].Trim();
            // Localized at parse time, so Description holds the translated text, not the key.
            Description = ScriptLocalization.Get(_gearData[DATA_DESCRIPTION].Trim());
            int numGear = int.Parse(_gearData[DATA_NUM_CARDS].Trim());
            Gear = new List<CardData>();
            CardCounts = new Dictionary<string, int>();

            for (int i = 0; i < numGear; i++)
            {
                string cardName = _gearData[DATA_CARD_NAME + i].Trim();
                // The Dictionary indexer throws KeyNotFoundException for a name missing from the
                // pool.
                CardData data = GachaManager.Instance.CardPool[cardName];
                Gear.Add(data);
                if (!CardCounts.ContainsKey(data.Name))
                {
                    CardCounts.Add(data.Name, 1);
                }
                else
                {
                    CardCounts[data.Name]++;
                }
            }
        }

        /// <summary>
        /// Leaves Category, Description and CardCounts untouched, so a fresh gear built here writes
        /// Category 0 and an empty description.
        /// </summary>
        public void Init(int _rarity, string _name, List<CardData> _gear, string _iconName = "",int _uniqueId = -1)
        {
            Rarity = _rarity;
            Name = _name;
            Gear = _gear;
            IconName = _iconName;
            // Only -1 takes the next counter id; any other value is taken as the id.
            if (_uniqueId == -1)
            {
                Id = UniqueIdCounter++;
            }
            else
            {
                Id = _uniqueId;
            }
        }

        public string ToSeparatedString(char _separator = ';')
        {
            string cards = string.Empty;
            // Card names are joined with the separator and no trailing one: A, B, C gives "A;B;C".
            for (int i = 0; i < Gear.Count; i++)
            {
                CardData data = Gear[i];
                cards += data.Name;
                if (i < Gear.Count - 1)
                {
                    cards += _separator;
                }
            }

            // Output fields follow the column order ParseData reads: id, category, name, rarity,
            // icon, description, count and cards.
            return Id.ToString() + _separator + "\t" + Category + _separator + "\t" + Name + _separator + "\t\t" + Rarity + _separator + "\t" + IconName + _separator + "\t" +
                   Description + _separator + "\t" + Gear.Count + _separator + "\t" + cards + "\n";
        }
    }
}
