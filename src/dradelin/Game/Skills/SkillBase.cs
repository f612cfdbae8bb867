/*
 * Networked base for all skills, exposing the icon, localized name and description through
 * IUnlockable. The name and description are looked up by tag on every request and stored in title
 * and description, so those properties hold the last looked-up text.
 */
using UnityEngine;


using dradelin.Game.ExternalFiles;
using UnityEngine.Networking;

namespace dradelin.Game.Skills
{
    [AddComponentMenu("xlDev/Skills/SkillBase")]
    public class SkillBase : NetworkBehaviour,IUnlockable
    {
        public bool forceUnlock = false;

        /// <summary>
        /// The key that SkillCollection.GetSkillByID and SkillSpawner's slot values match against.
        /// </summary>
        public int skillID = 0;
		public Sprite skillIcon = null;
		public bool locked = false;

        public string titleLocTag;
        public string descriptionLocTag;

        public string title{get;set;}
        public string description { get; set; }

        
        public Sprite GetIcon()
        {
            return skillIcon;
        }

        public string GetName()
        {
            title = ExternalFilesManager.FindTextFromTag(titleLocTag);
            return title;
        }

        public string GetDescription()
        {
            description =  ExternalFilesManager.FindTextFromTag(descriptionLocTag);
            return description;
        }
        public GameObject GetGameObject()
        {
            return this.gameObject;
        }
    }
}
