/*
 * AudioTrigger subtype with no members of its own; base behaviour unchanged.
 */
using UnityEngine;

using dradelin.Engine.Audio;

public class TriggerOnFail : AudioTrigger
{
}
