/*
 * Generates random gear sets from the loaded card pool and writes them to one text file when the
 * component starts. Each gear draws a rarity, a card count in that rarity's range and a random
 * filter on card type, target, alignment, effect and modifiers; cards of that rarity that pass are
 * sampled with replacement. Gears whose filter leaves no cards are skipped, so the file can hold
 * fewer than NumGears rows. GachaManager's card pool must be filled before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorvaTec
{
    public class RandomGearCreator : MonoBehaviour
    {
        public int NumGears;
        private const int MAX_NUM_ICONS = 12;
        public void Start()             
        {
            CreateRandomGears(NumGears);
        }
        private void CreateRandomGears(int _numGears)
        {
            string fileText = string.Empty;
            for (int i = 0; i < _numGears; i++)
            {
                GearData data = CreateRandomGear();
                if (data != null)
                {
                    fileText += data.ToSeparatedString(';');
                }
            }

            // WriteAllText replaces the whole file under the project's data folder with the rows
            // built this run.
            System.IO.File.WriteAllText(Application.dataPath + "/Prefabs/Resources/Data/GearData.txt", fileText);
        }

        private GearData CreateRandomGear()
        {
            // Range with int bounds excludes the maximum, so rarity is 0 to 4 and the default case
            // below is not reached with five rarities.
            int rarity = Random.Range(0, CardData.NUM_RARITIES);
            int numCards;
            // Upper bounds are exclusive too: common 4-6 cards, uncommon 6-8, rare 8-10, epic
            // 10-12, legendary 12-15.
            switch (rarity)
            {
                case CardData.RARITY_COMMON:
                    numCards = Random.Range(4, 7);

                    break;
                case CardData.RARITY_UNCOMMON:
                    numCards = Random.Range(6, 9);

                    break;
                case CardData.RARITY_RARE:
                    numCards = Random.Range(8, 11);

                    break;
                case CardData.RARITY_EPIC:
                    numCards = Random.Range(10, 13);
                    break;
                case CardData.RARITY_LEGENEDARY:
                    numCards = Random.Range(12, 16);

                    break;
                default:
                    throw new System.ApplicationException("rarity not defined correctly!");
            }

            // Each Ignore flag is set with a 50% chance; a category not ignored must match its
            // random list, and an empty list rejects every card.
            GearCreationParameters filter = new GearCreationParameters()
            {
                Rarity = rarity,
                NumCards = numCards,
                IgnoreTypes = Random.Range(0f, 1f) > 0.5f,
                IgnoreTargets = Random.Range(0f, 1f) > 0.5f,
                IgnoreAlignments = Random.Range(0f, 1f) > 0.5f,
                IgnoreEffects = Random.Range(0f, 1f) > 0.5f,
                IgnoreModifiers = Random.Range(0f, 1f) > 0.5f,
                Types = CreateRandomListFromEnum<CardData.TypeEnum>(),
                Targets = CreateRandomListFromEnum<CardData.TargetEnum>(),
                Alignments = CreateRandomListFromEnum<CardData.AlignmentEnum>(),
                Modifiers = CreateRandomListFromEnum<CardData.ModifierEnum>(),
                Effects = CreateRandomListFromEnum<CardData.EffectEnum>(), 
            };

            return CreateCardGear(filter, FilterCardGear(filter));
        }

        private GearData CreateCardGear(GearCreationParameters _params, List<CardData> _filteredCards)
        {
            if (_filteredCards.Count == 0)
            {
                return null;
            }

            GearData data = new GearData();
            int numCards = _params.NumCards;
            List<CardData> gear = new List<CardData>();
            List<string> names = new List<string>();
            for(int i = 0 ; i < numCards; i++)
            {
                // Samples with replacement, so one card can fill several slots and the count
                // always equals NumCards.
                int lookUp = Random.Range(0, _filteredCards.Count);
                CardData sampleCard = _filteredCards[lookUp];
                gear.Add(sampleCard);
                names.Add(sampleCard.Name);
            }

            // Icon index runs 0 to MAX_NUM_ICONS - 1, e.g. "gear_object_7_color".
            string iconName = "gear_object_" + Random.Range(0, MAX_NUM_ICONS) + "_color";
            // Passing no id makes Init take the next value of GearData.UniqueIdCounter.
            data.Init(_params.Rarity, GenerateGearName(_params, gear), gear, iconName);
            return data;
        }

        private List<CardData> FilterCardGear(GearCreationParameters _params)
        {
            List<CardData> filteredCards = new List<CardData>();

            Dictionary<string, CardData> cards = GachaManager.Instance.CardPool;
            foreach (var pair in cards)
            {
                CardData card = pair.Value; 
                // Rarity must match exactly; the other checks are skipped for any category whose
                // Ignore flag is set.
                if (card.Rarity != _params.Rarity)
                {
                    continue;
                }

                if (!_params.IgnoreTypes && !IsCardDataInFilterEnum(_params.Types, card.Type))
                {
                    continue;
                }
                if (!_params.IgnoreTargets && !IsCardDataInFilterEnum(_params.Targets, card.Target))
                {
                    continue;
                }
                if (!_params.IgnoreAlignments && !IsCardDataInFilterEnum(_params.Alignments, card.Alignment))
                {
                    continue;
                }
                if (!_params.IgnoreEffects && !IsCardDataInFilterEnum(_params.Effects, card.Effect))
                {
                    continue;
                }

                if (!_params.IgnoreModifiers)
                {
                    // A card passes if at least one of its modifier keys is in the list; a card
                    // with no modifiers fails unless modifiers are ignored.
                    bool hasModifers = false;
                    foreach (var modifier in card.Modifiers)
                    {
                        if (!IsCardDataInFilterEnum(_params.Modifiers, modifier.Key))
                        {
                            continue;
                        }
                        hasModifers = true;
                    }
                    if (!hasModifers)
                    {
                        continue;
                    }
                }
                filteredCards.Add(card);
            }
            return filteredCards;
        }
        
        /// <summary>
        /// Compares by ToString name rather than by value; an empty list returns false.
        /// </summary>
        private bool IsCardDataInFilterEnum<T>(T[] _list, T _data)
        {
            for (int i = 0; i < _list.Length; i++)
            {
                if (_list.GetValue(i).ToString() == _data.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        private T[] CreateRandomListFromEnum<T>()
        {
            System.Array array = System.Enum.GetValues(typeof (T));
            List<T> list = new List<T>((T[])array);
            // List length is 0 to count - 1, so it never holds every member: AlignmentEnum's three
            // values give 0, 1 or 2 entries. Drawn values are removed from the working list, so no
            // member repeats.
            int lookUp = Random.Range(0, array.Length);
            T[] randomList = new T[lookUp];
            for (int i = 0; i < lookUp; i++)
            {
                int rand = Random.Range(0, list.Count);
                randomList[i] = list[rand];
                list.Remove(randomList[i]);
            }
            return randomList;
        }

        private string GenerateGearName(GearCreationParameters _params, List<CardData> _gear)
        {
            return string.Empty;
        }
        private struct GearCreationParameters
        {
            public int Rarity { get; set; }
            public int NumCards { get; set; }
            public bool IgnoreTypes { get; set; }
            public CardData.TypeEnum[] Types { get; set; }
            public bool IgnoreTargets { get; set; }
            public CardData.TargetEnum[] Targets { get; set; }
            public bool IgnoreAlignments { get; set; }
            public CardData.AlignmentEnum[] Alignments { get; set; }
            public bool IgnoreEffects { get; set; }
            public CardData.EffectEnum[] Effects { get; set; }

            public bool IgnoreModifiers { get; set; }
            public CardData.ModifierEnum[] Modifiers { get; set; }
        }
    }
}
