/*
 * Builds NPC portraits on a renderer's material by setting shader properties: a texture sheet,
 * random part indices, randomized colors and a few random switches. GenerateNPCPortrait stores
 * race and gender, then GenerateNPC seeds Unity's Random and picks the matching option counts and
 * palettes from the NPCPortraitDatabase found through the ExternalFilesManager tag. It writes each
 * property through small helpers that skip properties the shader lacks. StoryPortrait instead
 * switches the shader to a fixed story texture looked up by NPC name. In tutorials the result is
 * also copied onto the other role's jail icons.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.GUI;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/NPCPortraitGenerator")]
    public class NPCPortraitGenerator : MonoBehaviour
    {
        /// <summary>
        /// Selects which sprite sheet of the race and gender GenerateNPC uses.
        /// </summary>
        public enum portraitType
        {
            Generic,
            Mentor,
            Sidekick,
            Damsel
        }

        public GameObject narrativeNPCPrefab;
        /// <summary>
        /// Acts as the "no color" marker: the helpers never write a color equal to it, and
        /// GetRandomColor returns it for an empty palette.
        /// </summary>
        public Color DefaultColor;

        /// <summary>
        /// The image shows the portrait through the sprite renderer's material, which the methods
        /// below assign to it.
        /// </summary>
        public Image image;
        public SpriteRenderer spriteRenderer;


        // Private Fields

        #region Fields

        private NarrativePortraits m_storyPortraits = null;
        private NPCPortraitDatabase m_portraitDatabase = null;

        /// <summary>
        /// The database variation range rescaled from 0 to 255 into 0 to 1, refreshed every frame
        /// in Update.
        /// </summary>
        private float m_colorVariationRange = 0;

        private int m_gender = 0;
        private int m_race = 0;

        #endregion Fields

        /// <summary>
        /// Looks up the database by tag. GenerateNPC repeats the lookup if it runs before Start.
        /// </summary>
        void Start()
        {
            m_portraitDatabase = GameObject.FindGameObjectWithTag("ExternalFilesManager").GetComponent<NPCPortraitDatabase>();

            m_colorVariationRange = m_portraitDatabase.colorVariationRange / 255f;

            if (narrativeNPCPrefab)
            {
                m_storyPortraits = narrativeNPCPrefab.GetComponent<NarrativePortraits>();
            }
        }

        void Update()
        {
            if (m_portraitDatabase)
            {
                m_colorVariationRange = m_portraitDatabase.colorVariationRange / 255f;
            }
        }

        /// <summary>
        /// Shows a story character by setting _SwitchStory to 1 and, when the story portrait
        /// component is available, setting MainTex to its texture for npcName. The
        /// NarrativePortraits component is fetched again on each call.
        /// </summary>
        public void StoryPortrait(string npcName)
        {
            if (!spriteRenderer)
            {
                return;
            }

            if (narrativeNPCPrefab)
            {
                m_storyPortraits = narrativeNPCPrefab.GetComponent<NarrativePortraits>();
            }

            // Renderer.material returns this renderer's own material instance. Giving the same
            // instance to the image makes the image display the changes made below.
            image.material = spriteRenderer.material;

            Material mat = spriteRenderer.material;

            if (mat.HasProperty("_SwitchStory"))
            {
                mat.SetFloat("_SwitchStory", 1);
            }

            if (mat.HasProperty("MainTex") && m_storyPortraits)
            {
                mat.SetTexture("MainTex", m_storyPortraits.GetTextureFromName(npcName));
            }
        }

        /// <summary>
        /// Race and gender are stored as ints. Race values 0 to 3 map to cat, sheep, hind and fox,
        /// and any other value falls back to cat. Gender 0 means male and any other value means
        /// female.
        /// </summary>
        public void GenerateNPCPortrait(int seed, NarrativeNPC.GenderEnum gender, NarrativeNPC.RaceEnum race, portraitType type)
        {
            m_gender = (int)gender;
            m_race = (int)race;
            GenerateNPC(seed, type);
        }

        /// <summary>
        /// Generates the NPC.
        /// </summary>
        /// <param name="seed">Seed.</param>
        private void GenerateNPC(int seed, portraitType type)
        {
            if (!m_portraitDatabase)
            {
                m_portraitDatabase = GameObject.FindGameObjectWithTag("ExternalFilesManager").GetComponent<NPCPortraitDatabase>();
            }

            if (!m_portraitDatabase || !image || !spriteRenderer)
            {
                return;
            }

            image.material = spriteRenderer.material;

            Material mat = spriteRenderer.material;

            // Seeding means the same seed, race, gender, type and database data give the same
            // portrait, as long as the order of the Random calls below is unchanged. Adding,
            // removing or reordering a call alters every later pick.
            Random.seed = seed;

            // chg supplies textures and palettes from the inspector, while gen supplies the option
            // counts from the JSON file.
            NPCPortraitDatabase.CharacterGender chg = null;
            NPCPortraitDatabase.Gender gen = null;


            if (m_race == 0)
            {
                if (m_gender == 0)
                {
                    gen = m_portraitDatabase.NPCGen.Cat.Male;
                    chg = m_portraitDatabase.cat.Male;
                }
                else
                {
                    gen = m_portraitDatabase.NPCGen.Cat.Female;
                    chg = m_portraitDatabase.cat.Female;
                }
            }
            else if (m_race == 1)
            {
                if (m_gender == 0)
                {
                    gen = m_portraitDatabase.NPCGen.Sheep.Male;
                    chg = m_portraitDatabase.sheep.Male;
                }
                else
                {
                    gen = m_portraitDatabase.NPCGen.Sheep.Female;
                    chg = m_portraitDatabase.sheep.Female;
                }
            }
            else if (m_race == 2)
            {
                if (m_gender == 0)
                {
                    gen = m_portraitDatabase.NPCGen.Hind.Male;
                    chg = m_portraitDatabase.hind.Male;
                }
                else
                {
                    gen = m_portraitDatabase.NPCGen.Hind.Female;
                    chg = m_portraitDatabase.hind.Female;
                }
            }
            else if (m_race == 3)
            {
                if (m_gender == 0)
                {
                    gen = m_portraitDatabase.NPCGen.Fox.Male;
                    chg = m_portraitDatabase.fox.Male;
                }
                else
                {
                    gen = m_portraitDatabase.NPCGen.Fox.Female;
                    chg = m_portraitDatabase.fox.Female;
                }
            }
            else
            {
                if (m_gender == 0)
                {
                    gen = m_portraitDatabase.NPCGen.Cat.Male;
                    chg = m_portraitDatabase.cat.Male;
                }
                else
                {
                    gen = m_portraitDatabase.NPCGen.Cat.Female;
                    chg = m_portraitDatabase.cat.Female;
                }
            }

            // Nothing is written when the race and gender have no data or no generic sheet, even
            // for the other portrait types.
            if (chg == null || chg.spriteSheet == null)
            {
                return;
            }

            // A value of 0 selects generated mode, undoing the 1 that StoryPortrait sets.
            if (mat.HasProperty("_SwitchStory"))
            {
                mat.SetFloat("_SwitchStory", 0);
            }

            // Set Texture
            if (type == portraitType.Generic)
            {
                // Each type uses its own sheet. An unassigned sheet leaves the material's current
                // texture, because SetTextureProperty skips null textures.
                SetTextureProperty(mat, "MainTex", chg.spriteSheet);
            }
            else if (type == portraitType.Mentor)
            {
                SetTextureProperty(mat, "MainTex", chg.spriteSheetMentor);
            }
            else if (type == portraitType.Damsel)
            {
                SetTextureProperty(mat, "MainTex", chg.spriteSheetDamsel);
            }
            else if (type == portraitType.Sidekick)
            {
                SetTextureProperty(mat, "MainTex", chg.spriteSheetSideKick);
            }

            SetRandomFloatProperty(mat, "SwitchStory", 0, gen.Cloth);

            // Set Random Values for each mesh
            SetRandomFloatProperty(mat, "Cloth", 0, gen.Cloth);
            // Each part index is drawn from 0 to count - 1, because Random.Range with int
            // arguments excludes max. For example, Face = 5 gives 0 to 4, and a count of 0 or 1
            // always gives 0.
            SetRandomFloatProperty(mat, "Face", 0, gen.Face);
            SetRandomFloatProperty(mat, "Hair", 0, gen.Hair);
            SetRandomFloatProperty(mat, "Ears", 0, gen.Ears);
            SetRandomFloatProperty(mat, "Eyebrows", 0, gen.Eyebrows);
            SetRandomFloatProperty(mat, "Eyes", 0, gen.Eyes);
            SetRandomFloatProperty(mat, "Nose", 0, gen.Nose);
            SetRandomFloatProperty(mat, "Mouth", 0, gen.Mouth);

            // Set Colors
            SetColorProperty(mat, "_ColorCloth1", chg.colorCloth);
            SetColorProperty(mat, "_ColorTshirt", chg.colorTShirt);
            SetColorProperty(mat, "_ColorEyes", chg.colorEyes);
            SetColorProperty(mat, "_ColorSkin1", chg.colorSkin1);

            // A value of -1 means no exception matched. Any entry for this race overrides the
            // default, and with several entries the last one wins.
            float stainP = -1;

            foreach (NPCPortraitDatabase.StainException se in m_portraitDatabase.stainException)
            {
                if (se == null)
                    continue;

                if ((int)se.race == m_race)
                {
                    stainP = se.stainProbability;
                }
            }
            if (stainP == -1)
            {
                stainP = m_portraitDatabase.stainProbability;
            }

            // With 0.66, about two portraits in three get a separately drawn second skin color.
            // The rest copy the first skin color, which SetColor writes only if it differs from
            // DefaultColor.
            if (Random.Range(0f, 1f) < stainP)
            {
                SetColorProperty(mat, "_ColorSkin2", chg.colorSkin2);
            }
            else
            {
                SetColor(mat, "_ColorSkin2", mat.GetColor("_ColorSkin1"));
            }

            SetColorProperty(mat, "_ColorHair1", chg.colorHair);
            SetColorProperty(mat, "_ColorMouth1", chg.colorMouth);

            // Each switch is 0 or 1 with even odds, and _EarsTacheType takes 0, 1 or 2.
            SetBoolProperty(mat, "_FaceType");
            SetBoolProperty(mat, "_TshirtStyle");
            SetRandomFloatProperty(mat, "_EarsTacheType", 0, 3);

            // Runs last so the jail icons receive the finished material.
            SetTutoMedal(mat);
        }

        /// <summary>
        /// During the stealth tutorial the hacker's jail icons take this portrait's sprite and
        /// material, and during the hacker tutorial the stealth player's icons do. A missing
        /// player, actions or jail manager skips the copy.
        /// </summary>
        void SetTutoMedal(Material mat)
        {
            if (PlayerAccount.IsStealthTutorial())
            {
                if (!PlayerData.hacker || !PlayerData.hacker.actions || !PlayerData.hacker.actions.m_JailMgr)
                    return;
                {
                    foreach (HudJailIcon hudJailIcon in PlayerData.hacker.actions.m_JailMgr.HudHackerJailIcons)
                    {
                        hudJailIcon.playerIcon.sprite = image.sprite;
                        hudJailIcon.playerIcon.material = mat;
                    }
                }
            }
            else if (PlayerAccount.IsHackerTutorial())
            {
                if (!PlayerData.stealth || !PlayerData.stealth.actions || !PlayerData.stealth.actions.m_JailMgr)
                    return;
                {
                    foreach (HudJailIcon hudJailIcon in PlayerData.stealth.actions.m_JailMgr.HudStealthJailIcons)
                    {
                        hudJailIcon.playerIcon.sprite = image.sprite;
                        hudJailIcon.playerIcon.material = mat;
                    }

                }
            }

        }

        /// <summary>
        /// Writes a fixed color, skipping it when the shader lacks the property or the color equals
        /// DefaultColor.
        /// </summary>
        void SetColor(Material mat, string propName, Color color)
        {
            if (mat.HasProperty(propName) && color != DefaultColor)
            {
                mat.SetColor(propName, color);
            }
        }

        /// <summary>
        /// Writes a varied color drawn from the palette. A null or empty palette yields
        /// DefaultColor, which leaves the property as it is.
        /// </summary>
        void SetColorProperty(Material mat, string propName, Color[] colors)
        {
            if (mat.HasProperty(propName))
            {
                Color col = GetRandomColor(colors);

                if (col != DefaultColor)
                {
                    mat.SetColor(propName, col);
                }
            }
        }

        void SetTextureProperty(Material mat, string propName, Texture texture)
        {
            if (mat.HasProperty(propName) && texture)
            {
                mat.SetTexture(propName, texture);
            }
        }

        /// <summary>
        /// Texture counterpart of SetColorProperty. A null or empty array writes nothing.
        /// </summary>
        void SetRandomTextureProperty(Material mat, string propName, Texture[] textures)
        {
            if (mat.HasProperty(propName))
            {
                Texture texture = GetRandomSprite(textures);

                if (texture)
                {
                    mat.SetTexture(propName, texture);
                }
            }
        }

        void SetBoolProperty(Material mat, string propName)
        {
            if (!mat)
                return;

            if (mat.HasProperty(propName))
            {
                mat.SetFloat(propName, Random.Range(0f, 1f) < 0.5f ? 0 : 1);
            }
        }

        void SetRandomFloatProperty(Material mat, string propName, int min, int max)
        {
            if (!mat)
                return;

            if (mat.HasProperty(propName))
            {
                mat.SetFloat(propName, Random.Range(min, max));
            }
        }

        Texture GetRandomSprite(Texture[] tab)
        {
            if (tab == null || tab.Length < 1)
            {
                return null;
            }

            return tab[Random.Range(0, tab.Length)];
        }

        /// <summary>
        /// Picks a palette entry at random and shifts its saturation and value each by a random
        /// amount within ±m_colorVariationRange, keeping the hue. For example, with a range of 25
        /// (about 0.098), a color at S 0.5 and V 0.8 ends between S 0.402 and 0.598 and between V
        /// 0.702 and 0.898, and results are clamped to 0 to 1.
        /// </summary>
        Color GetRandomColor(Color[] tab)
        {
            if (tab == null || tab.Length < 1)
            {
                return DefaultColor;
            }

            Color temp = tab[Random.Range(0, tab.Length)];

            float H, S, V = 0;

            Color.RGBToHSV(temp, out H, out S, out V);

            S = Mathf.Clamp(S + Random.Range(-m_colorVariationRange, m_colorVariationRange), 0, 1);
            V = Mathf.Clamp(V + Random.Range(-m_colorVariationRange, m_colorVariationRange), 0, 1);

            return Color.HSVToRGB(H, S, V);
        }

        /// <summary>
        /// Applies the same saturation and value variation to a given color instead of a palette
        /// pick.
        /// </summary>
        Color GetRandomColor(Color temp)
        {
            float H, S, V = 0;

            Color.RGBToHSV(temp, out H, out S, out V);

            S = Mathf.Clamp(S + Random.Range(-m_colorVariationRange, m_colorVariationRange), 0, 1);
            V = Mathf.Clamp(V + Random.Range(-m_colorVariationRange, m_colorVariationRange), 0, 1);

            return Color.HSVToRGB(H, S, V);
        }
    }
}
