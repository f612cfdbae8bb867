/*
 * Carries one event callback: its callback type, the sending GameObject and untyped extra info.
 */
using System;
using UnityEngine;

public struct AkEventCallbackMsg
{
	public AkCallbackType type;
	public GameObject sender;
	public System.Object info;
}
