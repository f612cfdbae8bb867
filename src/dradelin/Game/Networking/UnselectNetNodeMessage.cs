/*
 * Message type with no fields, derived straight from UNet MessageBase, so it sends no payload.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class UnselectNetNodeMessage 
        : MessageBase
    {
    }
}
