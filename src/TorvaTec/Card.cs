/*
 * Unity component holding a card's icon sprite, an upgrade flag and its parsed CardData.
 */
using UnityEngine;
using UnityEngine.UI;
using GarneRa;

namespace TorvaTec
{
    public class Card : MonoBehaviour
    {
        public Sprite Icon;

        public bool IsUpgrade; 

        public CardData CardData;
    }
}
