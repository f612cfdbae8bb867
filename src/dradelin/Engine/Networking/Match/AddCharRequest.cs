using System;

namespace dradelin.Engine.Networking.Match
{
    /// <summary>
    /// The "charadd" request: a new character in the given slot, with its look.
    /// </summary>
    [Serializable]
    public class AddCharRequest : NetRequest
    {
        // Members
        public int slotId;

        public string name;

        public short gender;
        public short race;
        public short furStyle;
        public short furColor;
        public short clothStyle;
        public short clothColor;

        /// <summary>
        /// Constructor
        /// </summary>
        public AddCharRequest()
        { }
    }
}
