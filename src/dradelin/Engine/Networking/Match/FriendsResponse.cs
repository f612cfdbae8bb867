/*
 * Describes friend data returned by the server. Friend holds one person's name, level, email and
 * online flag. FriendsResponse fills three Friend lists (friends, invitations and
 * pendingInvitations) from JSON through Parse.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class Friend
    {
        public string name;

        public int level = 0;

        public string email;

        public bool online = false;
    }

    [Serializable]
    public class FriendsResponse : BasicNetResponse
    {
        // Membres

        public List<Friend> friends;
        public List<Friend> invitations;
        public List<Friend> pendingInvitations;

        public FriendsResponse()
        { }

        public override string ToString()
        {
            return string.Format("[{0}]-friends:{1},invitations:{2}", base.ToString(), friends, invitations);
        }

        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(System.Object obj)
        {
            // Fields absent from the JSON keep their prior values, so on a fresh instance a list
            // the server leaves out stays null.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }

    }
}
