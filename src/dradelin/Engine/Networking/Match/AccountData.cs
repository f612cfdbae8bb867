/*
 * Network responses for character calls: AddCharResponse carries a seed, CharListResponse a
 * character list, and BasicNetResponse adds nothing. The Parse overrides fill the object in place
 * from obj.ToString() through JsonUtility.FromJsonOverwrite, so fields missing from the JSON keep
 * their current values.
 */
using System.Collections.Generic;

namespace dradelin.Engine.Networking.Match
{
    [System.Serializable]
    public class AddCharResponse : NetResponse
    {
        public int seed;

        public AddCharResponse() {  }

        public AddCharResponse(int otherSeed) {
            seed = otherSeed; }

        public override string ToString()
        {
            return string.Format("[{0}]-matches.Count:{1}",
                base.ToString(),
                seed);
        }

        /// <summary>
        /// obj must be the JSON text or something whose ToString returns it; a null obj throws.
        /// </summary>
        public override void Parse(object obj) {
            UnityEngine.JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }


    [System.Serializable]
    public class BasicNetResponse : NetResponse
    {
        public BasicNetResponse() {  }
    }


    [System.Serializable]
    public class CharListResponse : NetResponse
    {
        public System.Collections.Generic.List<dradelin.Game.PlayerAccount.Character> characters;

        public CharListResponse() { }

        public CharListResponse(System.Collections.Generic.List<dradelin.Game.PlayerAccount.Character> otherCharacters)
        {
            characters = otherCharacters;
        }

        /// <summary>
        /// Prints the character count, or 0 when the list is null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}]-matches.Count:{1}",
                base.ToString(),
                characters == null ? 0 : characters.Count);
        }

        public override void Parse(object obj)
        {
            UnityEngine.JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }


}
