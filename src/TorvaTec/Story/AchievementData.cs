/*
 * Holds one achievement rule parsed from a ';'-separated line of the achievement data table: its
 * id, name, the game state it applies in, up to two named triggers with values, two flags and a
 * description. Only CurrentSteps can be set from outside, and AchievementManager uses it to track
 * progress between the service and the table.
 */
using UnityEngine;

namespace TorvaTec.Story
{
    public class AchievementData
    {
        #region public properties
        public string Id { get; private set; }

        public string Name { get; private set; }

        public string State { get; private set; }

        public string Trigger1 { get; private set; }

        public int TriggerValue1 { get; private set; }

        public string Trigger2 { get; private set; }

        public int TriggerValue2 { get; private set; }

        public bool Visible { get; private set; }

		public bool Incremental { get; private set; }

        public string Description { get; private set; }

        public int CurrentSteps { get; set; }
        #endregion

        #region data
		/// <summary>
		/// Column positions of each field in the split line, so a line needs at least ten fields.
		/// </summary>
		private const int DATA_ACHIEVEMENT_ID              = 0;
        private const int DATA_ACHIEVEMENT_NAME            = 1;
        private const int DATA_ACHIEVEMENT_TRIGGER_STATE   = 2;
        private const int DATA_ACHIEVEMENT_TRIGGER1        = 3;
        private const int DATA_ACHIEVEMENT_TRIGGER_VALUE1 = 4;
        private const int DATA_ACHIEVEMENT_TRIGGER2       = 5;
        private const int DATA_ACHIEVEMENT_TRIGGER_VALUE2 = 6;
        private const int DATA_ACHIEVEMENT_VISIBLE        = 7;
        private const int DATA_ACHIEVEMENT_INCREMENTAL    = 8;
        private const int DATA_ACHIEVEMENT_DESCRIPTION    = 9;
        #endregion

        /// <summary>
        /// Trimming each field also strips a trailing carriage return from the last column.
        /// int.Parse throws FormatException on a non-numeric value column, and for the two flags
        /// only a number above zero counts as true, so 0 or -1 gives false.
        /// </summary>
        public void ParseData(string[] _achievementData)
        {
            Id = _achievementData[DATA_ACHIEVEMENT_ID].Trim();
            Name = _achievementData[DATA_ACHIEVEMENT_NAME].Trim();
            State = _achievementData[DATA_ACHIEVEMENT_TRIGGER_STATE].Trim();
            Trigger1 = _achievementData[DATA_ACHIEVEMENT_TRIGGER1].Trim();
            TriggerValue1 = int.Parse(_achievementData[DATA_ACHIEVEMENT_TRIGGER_VALUE1].Trim());
            Trigger2 = _achievementData[DATA_ACHIEVEMENT_TRIGGER2].Trim();
            TriggerValue2 = int.Parse(_achievementData[DATA_ACHIEVEMENT_TRIGGER_VALUE2].Trim());
            Visible = int.Parse(_achievementData[DATA_ACHIEVEMENT_VISIBLE].Trim()) > 0;
            Incremental = int.Parse(_achievementData[DATA_ACHIEVEMENT_INCREMENTAL].Trim()) > 0;
            Description = _achievementData[DATA_ACHIEVEMENT_DESCRIPTION].Trim();
        }
    }
}
