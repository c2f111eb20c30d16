/*
 * Builds one card definition from a row of text columns, checks that its icon sprites exist and
 * turns name columns into enum values. ParseData reads fixed columns up to the modifier count,
 * then a variable run of name/value pairs, then the description key, whose position shifts with
 * that count. The description is localized and filled with modifier values and duration through
 * the static GetStringReplacementList. Helpers map the parsed type, target, alignment and rarity
 * to frame sprites and rarity materials.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using I2.Loc;
using GarneRa;

namespace TorvaTec
{
    public class CardData
    {
        /// <summary>
        /// Column indices into the row passed to ParseData; from DATA_MODIFIER_NAME on they are
        /// bases that shift by two per modifier.
        /// </summary>
        private const int DATA_TYPE = 0;
        private const int DATA_NAME = 1;
        private const int DATA_ICONAME = 2;
        private const int DATA_RARITY = 3;
        private const int DATA_TARGET = 4;
        private const int DATA_EFFECT = 5;
        private const int DATA_USAGE = 6;
        private const int DATA_ALIGNMENT = 7;
        private const int DATA_DURATION = 8;
        private const int DATA_NUM_MODIFIER = 9;
        private const int DATA_MODIFIER_NAME = 10;
        private const int DATA_MODIFIER_VALUE = 11;

        /// <summary>
        /// Shares index 10 with DATA_MODIFIER_NAME because it is offset by numMods * 2: with no
        /// modifiers the description is column 10, and with two modifiers (columns 10-13) it is
        /// column 14.
        /// </summary>
        private const int DATA_DESCRIPTION = 10;

        #region PROPERTIES

        public enum TypeEnum
        {
            UPGRADE,
            BOOSTER
        }

        public enum TargetEnum
        {
            PLAYFIELD,
            BARRIER,
            PLAYER_NODE,
            ENEMY_NODE,
            NEUTRAL_NODE
        }

        public enum EffectEnum
        {
            NODE_DATA,
            RANDOM,
            KILL_SHIELD,
            BLOCK_ENEMY_CONNECTION,
            BLOCK_SUPPORT_CONNECTION,
            VIRUS_KILL,
            VIRUS_FILL,
            KILL_INCOMING,
            COPY_INCOMING,
            CUT_CONNECTION,
            REMOVE_DEBUFFS,
            REMOVE_BOOSTER,
            BARRIER_DESTRUCTION,
            NEUTRALIZE_NODE,
            CHANGE_NODE_OWNER,
        }

        public enum ModifierEnum
        {
            PRODUCTION,
            ATTACK,
            DEFENSE,
            STORAGE,
            SPEED,
            CONNECTIONS,
            VIRUS_KILL,
            VIRUS_FILL,
        }

        public enum AlignmentEnum
        {
            NEUTRAL,
            POSITIVE,
            NEGATIVE
        }

        public enum UsageEnum
        {
            OFFENSIVE,
            DEFENSIVE,
            NEUTRAL
        }

        public TypeEnum Type { get; private set; }
        public string Name { get; private set; }
        public string IconName { get; private set; }
        public AlignmentEnum Alignment { get; private set; }
        public int Rarity { get; private set; }
        public TargetEnum Target { get; private set; }
        public EffectEnum Effect { get; private set; }
        public Dictionary<ModifierEnum, float> Modifiers { get; private set; }
        public float Duration { get; private set; }
        public string Description { get; private set; }
        public string OriginalDescription { get; private set; }
        public UsageEnum Usage { get; private set; }

        #endregion PROPERTIES

        #region DATA_PARSING

        /// <summary>
        /// Expects the row already split into columns. A missing column, a non-numeric number, an
        /// unknown enum name or a missing "_icon" or "_iconSmall" sprite throws, so SpriteManager
        /// must be loaded first. Type is cast from its number without a range check, while the
        /// other enums are matched by name.
        /// </summary>
        public void ParseData(String[] _cardData)
        {
            Type = (TypeEnum) int.Parse(_cardData[DATA_TYPE].Trim());
            Name = _cardData[DATA_NAME].Trim();
            IconName = _cardData[DATA_ICONAME].Trim();
            
            if(SpriteManager.Instance.GetSprite(IconName + "_icon") == null)
            {
                throw new ApplicationException(IconName + "_icon is not available in spritemanager");
            }

            if (SpriteManager.Instance.GetSprite(IconName + "_iconSmall") == null)
            {
                throw new ApplicationException(IconName + "_iconSmall is not available in spritemanager");
            }
            
            Rarity = int.Parse(_cardData[DATA_RARITY]);
            Target = GetEnumType<TargetEnum>(_cardData[DATA_TARGET].Trim());
            Effect = GetEnumType<EffectEnum>(_cardData[DATA_EFFECT].Trim());
            Usage = GetEnumType<UsageEnum>(_cardData[DATA_USAGE].Trim());
            Alignment = GetEnumType<AlignmentEnum>(_cardData[DATA_ALIGNMENT].Trim());
            // Duration is parsed as an integer though stored as a float, so a column such as "2.5"
            // throws.
            Duration = int.Parse(_cardData[DATA_DURATION].Trim());
            int numMods = int.Parse(_cardData[DATA_NUM_MODIFIER].Trim());
            Modifiers = new Dictionary<ModifierEnum, float>();
            for (int i = 0; i < numMods; i++)
            {
                ModifierEnum modifier = GetEnumType<ModifierEnum>(_cardData[DATA_MODIFIER_NAME + (i * 2)].Trim());
                float value = float.Parse(_cardData[DATA_MODIFIER_VALUE + (i*2)].Trim());
                // Dictionary.Add throws on a repeated modifier name, so each modifier may appear
                // once per card.
                Modifiers.Add(modifier, value);
            }

            // OriginalDescription keeps the raw localization key; Description is overwritten below
            // with the localized, formatted text.
            OriginalDescription = Description = _cardData[DATA_DESCRIPTION + (numMods*2)].Trim();
            // The percent check runs on the key, not the translated text, so the key itself must
            // contain "%" for modifier values to be shown times 100.
            bool mkPercentage = Description.Contains("%");
            
            object[] formatData = GetStringReplacementList(Duration, Modifiers, mkPercentage);
            
            // string.Format is skipped when there is nothing to insert; a translation using more
            // placeholders than formatData holds throws a FormatException.
            Description = formatData.Length > 0 ? string.Format(ScriptLocalization.Get(Description), formatData) : ScriptLocalization.Get(Description);
        }

        /// <summary>
        /// Builds the string.Format arguments: modifier values in dictionary order at {0}..{n-1},
        /// then the duration truncated to int at {n} if positive. Example: {ATTACK: 0.25} with
        /// duration 5 and percentages gives [25, 5]; without percentages 0.25 truncates to 0. With
        /// no modifiers a positive duration alone is {0}, kept as the given float; with neither,
        /// the array is empty.
        /// </summary>
        public static object[] GetStringReplacementList(float _duration, Dictionary<ModifierEnum, float> _modifier, bool _modifiersAsPercentage)
        {
            object[] formatData = new object[0];
            int numMods = _modifier.Count;
            if (numMods > 0)
            {
                if (_duration > 0)
                {
                    formatData = new object[numMods + 1];
                    formatData[numMods] = (int) _duration;
                }
                else
                {
                    formatData = new object[numMods];
                }

                int i = 0;
                foreach (KeyValuePair<ModifierEnum, float> pair in _modifier)
                {
                    if (_modifiersAsPercentage)
                    {
                        formatData[i++] = (int)(pair.Value * 100);
                    }
                    else
                    {
                        formatData[i++] = (int) (pair.Value);
                    }
                }
            }
            else if (_duration > 0)
            {
                formatData = new object[] { _duration };
            }
            return formatData;
        }
        
        
        
        #endregion DATA_PARSING
        
        #region PREFABS

        public static readonly string[] PREFAB_NAMES =
        {
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty
        };

        /// <summary>
        /// Indexed by the RARITY_* values below, one entry for each of the NUM_RARITIES rarities.
        /// </summary>
        public static Color[] RarityColors =
        {
            new Color(147f / 255f, 147f / 255f, 147f / 255f),
            new Color(114f / 255f, 211f / 255f, 108f / 255f),
            new Color(72f / 255f, 109f / 255f, 228f / 255f),
            new Color(195f / 255f, 54f / 255f, 180f / 255f),
            new Color(214f / 255f, 168f / 255f, 52f / 255f)
        };

        public const int RARITY_COMMON = 0;
        public const int RARITY_UNCOMMON = 1;
        public const int RARITY_RARE = 2;
        public const int RARITY_EPIC = 3;
        public const int RARITY_LEGENEDARY = 4;

        public const int NUM_RARITIES = 5;

        #endregion PREFABS

        #region HELPER

        /// <summary>
        /// Matches the exact, case-sensitive member name, so numeric strings or other casing fail
        /// and throw an ApplicationException naming the text.
        /// </summary>
        private static T GetEnumType<T>(String _enumString)
        {
            Array allTypes = Enum.GetValues(typeof (T));
            foreach (T type in allTypes)
            {
                if (type.ToString() == _enumString)
                {
                    return type;
                }
            }
            throw new ApplicationException(_enumString + " does not exist inside an enum");
        }

        /// <summary>
        /// Checks in fixed order: upgrade cards get the upgrade frame whatever their target, then
        /// playfield and barrier targets, then alignment; NEUTRAL alignment reaches the last branch
        /// and gets the "_negative" frame.
        /// </summary>
        public Sprite GetCardFrame(string _prefix)
        {
            if (Type == TypeEnum.UPGRADE)
            {
                return SpriteManager.Instance.GetSprite(_prefix + "_upgrade");
            }
            if (Target == TargetEnum.PLAYFIELD)
            {
                return SpriteManager.Instance.GetSprite(_prefix + "_playfield");
            }
            if (Target == TargetEnum.BARRIER)
            {
                return SpriteManager.Instance.GetSprite(_prefix + "_barriers");
            }
            if (Alignment == AlignmentEnum.POSITIVE)
            {
                return SpriteManager.Instance.GetSprite(_prefix + "_positive");
            }
            return SpriteManager.Instance.GetSprite(_prefix + "_negative");
        }

        /// <summary>
        /// Rarity indexes GraphicManager's material array directly, so that array needs an entry
        /// for every rarity value in the data.
        /// </summary>
        public Material GetCardMaterial()
        {
            return GraphicManager.Instance.RarityMaterials[Rarity];
        }

        #endregion HELPER
    }
}
