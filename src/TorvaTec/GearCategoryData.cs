/*
 * Parses one gear category row: a numeric id, a name localized at parse time, a star count and an
 * icon name. Columns are trimmed, and a non-numeric id or star count throws.
 */
using System;
using I2.Loc;
using UnityEngine;


namespace TorvaTec
{
    public class GearCategoryData
    {
        private const int DATA_ID = 0;
        private const int DATA_NAME = 1;
        private const int DATA_STARS = 2;
        private const int DATA_RARITY_ICON = 3;

        public static int UniqueIdCounter = 0;

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Stars { get; private set; }
        public string IconName { get; private set; }
        public void ParseData(String[] _gearData)
        {
            Id = int.Parse(_gearData[DATA_ID].Trim());
            Name = ScriptLocalization.Get(_gearData[DATA_NAME].Trim());
            Stars = int.Parse(_gearData[DATA_STARS].Trim());
            IconName = _gearData[DATA_RARITY_ICON].Trim();

        }
    }
}
