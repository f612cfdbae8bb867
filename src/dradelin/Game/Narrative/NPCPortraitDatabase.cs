/*
 * Holds portrait-generation data for the four NPC races: sprite sheets and color palettes for each
 * race and gender set in the inspector, stain probabilities, and a color variation range. On Awake
 * it loads the JSON text resource named by NPCGeneratorFile into NPCGen, whose integers for each
 * gender are the option counts the portrait generator draws from. The nested serializable classes
 * mirror the JSON layout, so their field names must match the file's keys for JsonUtility to fill
 * them.
 */
using UnityEngine;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/NPCPortraitDatabase")]
    public class NPCPortraitDatabase : MonoBehaviour
    {

        // Serializable public class

        [System.Serializable]
        public class NPCGenerator
        {
            /// <summary>
            /// Root of the JSON file, with one entry per race, each split into male and female
            /// option counts.
            /// </summary>
            public Cat Cat;
            public Sheep Sheep;
            public Hind Hind;
            public Fox Fox;
        }
        [System.Serializable]
        public class Race
        {
        }

        [System.Serializable]
        public class Cat : Race
        {
            public Male Male;
            public Female Female;
        }

        [System.Serializable]
        public class Sheep : Race
        {
            public Male Male;
            public Female Female;
        }

        [System.Serializable]
        public class Hind : Race
        {
            public Male Male;
            public Female Female;
        }

        [System.Serializable]
        public class Fox : Race
        {
            public Male Male;
            public Female Female;
        }

        [System.Serializable]
        public class Gender
        {
            /// <summary>
            /// Number of variants for each face part. The generator draws a value from 0 up to one
            /// less than each count.
            /// </summary>
            public int Cloth;
            public int Ears;
            public int Eyebrows;
            public int Eyes;
            public int Face;
            public int Hair;
            public int Mouth;
            public int Nose;
        }

        [System.Serializable]
        public class Male : Gender
        {
        }

        [System.Serializable]
        public class Female : Gender
        {

        }

        /// <summary>
        /// Overrides stainProbability for one race. When several entries name the same race, the
        /// generator uses the last one.
        /// </summary>
        [System.Serializable]
        public class StainException
        {
            public NarrativeNPC.RaceEnum race;
            [Range(0, 1)]
            public float stainProbability = 0.66f;
        }

        [System.Serializable]
        public class CharacterData
        {
            public CharacterGender Male;
            public CharacterGender Female;
        }

        [System.Serializable]
        public class CharacterGender
        {
            /// <summary>
            /// Sheet used for generic portraits. The other three sheets serve mentor, sidekick and
            /// damsel portraits.
            /// </summary>
            public Texture spriteSheet;
            public Texture spriteSheetMentor;
            public Texture spriteSheetSideKick;
            public Texture spriteSheetDamsel;
            /// <summary>
            /// Palettes from which the generator picks one color before varying its saturation and
            /// value.
            /// </summary>
            public Color[] colorCloth;
            public Color[] colorTShirt;
            public Color[] colorEyes;
            public Color[] colorSkin1;
            public Color[] colorSkin2;
            public Color[] colorHair;
            public Color[] colorMouth;
        }

        // Exposed Fields

        #region ExposedFields

        public NPCPortraitDatabase.StainException[] stainException;

        [Header("COLOR AND SPRITESHEET")]
        public CharacterData sheep;
        public CharacterData cat;
        public CharacterData hind;
        public CharacterData fox;

        [Header("COLOR AND SPRITESHEET NPC STORY")]
        public CharacterData sheepNPC;
        public CharacterData catNPC;
        public CharacterData hindNPC;
        public CharacterData foxNPC;

        /// <summary>
        /// Resource path passed to Resources.Load, given without the file extension.
        /// </summary>
        public string NPCGeneratorFile = "NPCGenerator";
        /// <summary>
        /// Variation measured in 0 to 255 steps. The generator divides by 255, so 25 gives about
        /// ±0.098 on saturation and value.
        /// </summary>
        [Range(0, 255)]
        public float colorVariationRange = 25;
        /// <summary>
        /// Chance that a portrait gets a separate second skin color, used for races with no
        /// StainException entry.
        /// </summary>
        [Range(0, 1)]
        public float stainProbability = 0.66f;

        #endregion ExposedFields

        public NPCGenerator NPCGen { get; set; }

        void Awake()
        {
            // Loading in Awake means NPCGen is normally filled before generators look this
            // component up in their Start.
            TextAsset textAsset = Resources.Load<TextAsset>(NPCGeneratorFile);
            NPCGen = JsonUtility.FromJson<NPCGenerator>(textAsset.text);
        }
    }
}
