using UnityEngine;
using System.Collections.Generic;
using GarneRa.utility;

namespace TorvaTec
{
    /// <summary>
    /// Tuning values for one computer-opponent type, set in the inspector. The component only
    /// stores them.
    /// </summary>
    public class AiControlData : MonoBehaviour
    {

        /// <summary>
        /// Unity serializes enum fields as ints, so reordering or inserting members changes what
        /// saved inspector values mean.
        /// </summary>
        public enum PreferredEnemyEnum : int
        {
            WEAKEST = 0,
            NEAREST,
            MOSTVALUEABLE,
        }

        public enum PreferredNeutralEnum : int
        {
            NEAREST = 0,
            MOSTVALUEABLE,
        }

        public static readonly int ATTACKER_TYPE = Enum.Init(0);
        public static readonly int BALANCED_TYPE = Enum.Inc();
        public static readonly int DEFENDER_TYPE = Enum.Inc();

        /// <summary>
        /// Equals 3, the number of type constants above. Keep it in step with them.
        /// </summary>
        public static readonly int MAX_PLAYERAI_DATA =  2 + 1; // increment when adding more AI types

        public PreferredEnemyEnum PreferredEnemy;
        public PreferredNeutralEnum PreferredNeutral;

        public float CombinedPlayerAttackAdvantage;   // after this much time combined player armies have a numeric AND territory advantage, player AI will attack an enemy player
        public float CombinedNeutralAttackAdvantage;  // after this much time combined player armies have a numeric advantage, player AI will attack a neutral player
        public float AttackPlayerThreshold;  // the advantage player has to have on a city for player AI it to run an attack on player cities simulation
        public float AttackNeutralThreshold; // the advantage player has to have on a city for player AI it to run an attack on neutral cities simulation
        public float SupportThreshold; // how much of a virus advantage a city needs to have to send viruses
        public float KeepPowerThreshold; // when cities defending are attacked they will not go under this advantage
        public float KeepPowerSafetyThreshold; // when cities defending are not under attack and above the support threshold they will stop sending support at this advantage
        
        public float SupportSafetyThreshold; // wen cities look if they support neighbors they are allowed to go below the support ratio down to this number to do the support
        public float CutSupportSafetyThreshold; // if a city is losing we would stop support to early without this factor
        public float UpgradeThreshold; // when a city has a higher advantage then this multiplied by its ratio max it will start to upgrade
        public float GeneralBoostSafety; // when boosting surroundings don't boost if city has this threat or higher
        public float GeneralUpgradeSafety; // when upgrading city don't upgrade if city has this threat or higher
        public float NeutralCityTakeOverThreshold; // when a neutral city is taken over it will stay over this ratio
    }
}

namespace TorvaTec
{
    /// <summary>
    /// Match snapshot for music. Reset records the starting ownership, and Update recounts it each
    /// call.
    /// </summary>
    public class MusicState
    {
        public int numNeutralCities;
        public int numEnemyCities;
        public int numPlayerCities;
        public int numCities;

        public int numInitialNeutralCities;
        public int numInitialEnemyCities;
        public int numInitialPlayerCities;

        public bool firstAttackHappened;
        public City lastPlayerCity;

        public float totalPlayerVirusCount;
        public float initialPlayerVirusCount;

        public bool playerIsUnderAttack;
        public bool isCounteringConnection;

        /// <summary>
        /// Must run before Update, since numCities is fixed here and Update loops over that count.
        /// </summary>
        public void Reset()
        {
            lastPlayerCity = null;
            playerIsUnderAttack = false;

            numInitialNeutralCities = 0;
            numInitialEnemyCities = 0;
            numInitialPlayerCities = 0;
            firstAttackHappened = false;

            totalPlayerVirusCount = 0;
            initialPlayerVirusCount = 0;

            isCounteringConnection = false;
            

            List<City> cityList = Game.Instance.Playfield.CityList;

            numCities = cityList.Count;
            for (int i = 0; i < numCities; i++)
            {
                City city = cityList[i];
                // Owners that are none of neutral, AI or human still count toward numCities.
                if (city.Owner.IsNeutral())
                {
                    numInitialNeutralCities++;
                }
                else if (city.Owner.IsAi())
                {
                    numInitialEnemyCities++;
                }
                else if (city.Owner.IsHuman())
                {
                    numInitialPlayerCities++;
                    // Only human-owned cities add to the starting virus total.
                    initialPlayerVirusCount += city.Container.VirusCount;
                }
            }
        }

        /// <summary>
        /// Clears the per-call flags and counts first, so each call reflects only the current
        /// board.
        /// </summary>
        public void Update()
        {
            lastPlayerCity = null;
            playerIsUnderAttack = false;
            isCounteringConnection = false;
            List<City> cityList = Game.Instance.Playfield.CityList;

            if (numCities != cityList.Count)
            {
                Debug.LogError("number of cities somehow changed during gameplay!");
            }

            numNeutralCities = 0;
            numEnemyCities = 0;
            numPlayerCities = 0;
            totalPlayerVirusCount = 0;

            for (int i = 0; i < numCities; i++)
            {
                City city = cityList[i];
                if (city.Owner.IsNeutral())
                {
                    numNeutralCities++;
                }
                else if (city.Owner.IsAi())
                {
                    numEnemyCities++;
                }
                else if (city.Owner.IsHuman())
                {
                    numPlayerCities++;
                    lastPlayerCity = city;
                    totalPlayerVirusCount += city.Container.VirusCount;

                    if (city.UnderAttack)
                    {
                        playerIsUnderAttack = true;
                    }
                }
            }

            // since there can be just one last player city zero it out if more where found
            if (numPlayerCities > 1)
            {
                lastPlayerCity = null;
            }

            if(Game.Instance.Playfield.ConnectionList.Count > 0)
            {
                // Once true it stays true until Reset, so it marks that any connection has existed
                // this match.
                firstAttackHappened = true;
            }

            List<Connection> conList = Game.Instance.Playfield.ConnectionList;
            // The count is read once before the loop.
            for( int i = conList.Count, j = 0; j < i; j++ )
            {
                Connection connection = conList[j];
                if (connection.IsBeingCountered())
                {
                    // Set when any countered connection touches a human-owned city at either end.
                    if (connection.StartCity.Owner.IsHuman() || connection.EndCity.Owner.IsHuman())
                    {
                        isCounteringConnection = true;
                    }
                }
            }
        }
    }
}
