/*
 * Edits the character list held in PlayerAccount's shared CharacterData and writes it to a JSON
 * file through DataStorage. Each method that adds or removes characters saves the whole
 * CharacterData right after the change, while LoadCharacters replaces the in-memory data with what
 * is read back. Both create methods first build an empty CharacterData when none exists and add
 * nothing once the list holds maxCharacterNumber entries. The file key is fileName followed by the
 * account name with its dots removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Data;

namespace dradelin.Game.ExternalFiles
{
    public class CharacterSaveAndLoad : MonoBehaviour
    {
        public string folder = "Data";
        public string fileName = "CharacterData";

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F6))
            {
            }
        }

        public void OnEnable()
        {
        }

        /// <summary>
        /// Returns 0 rather than failing when no data or no list has been set.
        /// </summary>
        public int GetCharactersCount()
        {
            if (PlayerAccount.GetCharData() != null && PlayerAccount.GetCharData().characters != null)
                return PlayerAccount.GetCharData().characters.Count;

            return 0;
        }

        public PlayerAccount.Character GetCharactersByID(int id)
        {
            if(PlayerAccount.GetCharData() == null)
                return null;

            return PlayerAccount.GetCharData().FindCharacterByID(id);
        }

        public void RemoveAllCharacters()
        {
            if(PlayerAccount.GetCharData() == null)
                return;

            PlayerAccount.GetCharData().characters.Clear();

            SaveCharacters(PlayerAccount.GetCharData());
        }

        public void RemoveCharacterByID(int charID)
        {
            if (PlayerAccount.GetCharData() != null && PlayerAccount.GetCharData().characters != null)
            {
                // The data is saved whether or not Remove found a character to take out.
                PlayerAccount.GetCharData().characters.Remove(PlayerAccount.GetCharData().FindCharacterByID(charID));

                SaveCharacters(PlayerAccount.GetCharData());
            }
        }

        /// <summary>
        /// Keeps the caller's slotId and returns false without saving when that slot is taken or
        /// the list is full; with maxCharacterNumber 3 and two characters, a third in a free slot
        /// is added and saved, while a fourth returns false.
        /// </summary>
        public bool CreateAndAddCharacterAtID(PlayerAccount.Character chara)
        {
            if (PlayerAccount.GetCharData() == null)
            {
                PlayerAccount.SetCharData(new PlayerAccount.CharacterData());
                PlayerAccount.GetCharData().characters = new List<PlayerAccount.Character>();
            }

            if (PlayerAccount.GetCharData().FindCharacterByID(chara.slotId) != null)
            {
                return false;
            }

            if (PlayerAccount.GetCharData() != null
                && PlayerAccount.GetCharData().characters != null
                && PlayerAccount.GetCharData().characters.Count < PlayerAccount.instance.maxCharacterNumber)
            {
                PlayerAccount.GetCharData().characters.Add(chara);

                SaveCharacters(PlayerAccount.GetCharData());

                return true;
            }

            return false;
        }

        public bool CreateAndAddCharacter(string name, short gender, int storySeed)
        {
            // Without a PlayerAccount instance there is no maxCharacterNumber to check against, so
            // nothing is created.
            if (!PlayerAccount.instance)
            {
                return false;
            }

            if (PlayerAccount.GetCharData() == null)
            {
                PlayerAccount.SetCharData(new PlayerAccount.CharacterData());
                PlayerAccount.GetCharData().characters = new List<PlayerAccount.Character>();
            }


            if (PlayerAccount.GetCharData() != null
                && PlayerAccount.GetCharData().characters != null
                && PlayerAccount.GetCharData().characters.Count < PlayerAccount.instance.maxCharacterNumber)
            {
                PlayerAccount.Character newChar = CreateCharacter(name, gender, storySeed);
                // The slot is chosen by CharacterData among slots up to maxCharacterNumber, unlike
                // CreateAndAddCharacterAtID, which takes the slot from the caller.
                newChar.slotId = PlayerAccount.GetCharData().FindFirstFreeID((int)PlayerAccount.instance.maxCharacterNumber);

                PlayerAccount.GetCharData().characters.Add(newChar);

                SaveCharacters(PlayerAccount.GetCharData());

                return true;
            }

            return false;
        }

        public void Save()
        {
            SaveCharacters(PlayerAccount.GetCharData());
        }

        public PlayerAccount.CharacterData LoadCharacters()
        {
            // Builds the same key SaveCharacters writes, so the two must stay in step for saved
            // data to be found; fileName CharacterData with account ab.cd gives CharacterDataabcd.
            string dirPath = PlayerAccount.instance.accountName;

            if (!string.IsNullOrEmpty(dirPath))
                dirPath = dirPath.Replace(".", string.Empty);

            // The loaded object replaces the shared data outright, so in-memory edits that were
            // not saved are discarded.
            PlayerAccount.SetCharData(DataStorage.LoadFromFile<PlayerAccount.CharacterData>(StorageMethod.JSON, fileName + dirPath));

            return PlayerAccount.GetCharData();
        }

        void SaveCharacters(PlayerAccount.CharacterData data)
        {
            string dirPath = PlayerAccount.instance.accountName;

            if (!string.IsNullOrEmpty(dirPath))
                dirPath = dirPath.Replace(".", string.Empty);

            DataStorage.SaveToFile<PlayerAccount.CharacterData>(data, StorageMethod.JSON, fileName + dirPath);

        }

        PlayerAccount.Character CreateCharacter(string name, short gender, int storySeed)
        {
            // A new character starts at level 0 with 0 xp, and storySeed is stored as its seed.
            PlayerAccount.Character c = new PlayerAccount.Character();
            c.name = name;
            c.level = 0;
            c.xp = 0;
            c.seed = storySeed;
            c.gender = gender;

            c.gender = gender;

            return c;
        }
    }
}
