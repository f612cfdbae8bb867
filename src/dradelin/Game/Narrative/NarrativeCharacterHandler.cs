/*
 * Scene-wide singleton that creates NarrativeCharacter objects on request, either from a mission
 * ID and seed, or from story data. The story data is stored on the character before it is
 * generated with the story mission ID and seed.
 */
using UnityEngine;
using dradelin.Core;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/NarrativeCharacterHandler")]

    public class NarrativeCharacterHandler : Singleton<NarrativeCharacterHandler>
    {

        // Exposed Fields

        #region ExposedFields
        public NarrativeCharacter[] characters;

        #endregion ExposedFields

        // Public Methods

        #region PublicMethods

        public NarrativeCharacter GenerateCharacterFromSeed(int missionId, int _gender, int _race, int seed)
        {
            // Each call returns a new instance, and nothing is stored in the characters array.
            NarrativeCharacter ni = new NarrativeCharacter();

            ni.GenerateNarrativeCharacter((NarrativeCharacter.MissionID)missionId, _gender, _race, seed);
            return ni;
        }

        /// <summary>
        /// Story data is set before GenerateNarrativeCharacter runs, and the story mission ID and
        /// seed also serve as the generation mission ID and seed.
        /// </summary>
        public NarrativeCharacter GenerateCharacterFromData(string storyPlot, int _gender, int _race, int storyMissionID, int storySeed)
        {
            NarrativeCharacter ni = new NarrativeCharacter();
            ni.SetStoryMissionData(storyPlot, storyMissionID, storySeed);

            ni.GenerateNarrativeCharacter((NarrativeCharacter.MissionID)storyMissionID, _gender, _race, storySeed);

            return ni;
        }

        #endregion PublicMethods

        // Monobehaviour Methods
        #region MonoBehaviourMethods

        // Use this for initialization
        void Start()
        {

        }

        #endregion Monobehaviour Methods


    }
}
