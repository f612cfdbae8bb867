// Stand-in for the Wwise Unity integration (AkTriggerBase, AkUnityEventHandler, AkEvent, AkState): a trigger component fires
// the event and state components on its game object that list its type, and they post to AkSoundEngine.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AkTriggerBase : MonoBehaviour
{
	public delegate void Trigger(GameObject in_gameObject);

	public Trigger triggerDelegate = null;
}

public abstract class AkUnityEventHandler : MonoBehaviour
{
	// Built-in triggers fired by the handler's own Awake, Start and OnDestroy.
	public static readonly int AWAKE_TRIGGER_ID = (int)AkUtilities.ShortIDGenerator.Compute("Awake");
	public static readonly int START_TRIGGER_ID = (int)AkUtilities.ShortIDGenerator.Compute("Start");
	public static readonly int DESTROY_TRIGGER_ID = (int)AkUtilities.ShortIDGenerator.Compute("Destroy");

	public List<int> triggerList = new List<int>() { START_TRIGGER_ID };
	// Post on the object that fired the trigger instead of this one.
	public bool useOtherObject = false;

	public abstract void HandleEvent(GameObject in_gameObject);

	protected virtual void Awake()
	{
		RegisterTriggers(triggerList, HandleEvent);
		if (triggerList.Contains(AWAKE_TRIGGER_ID))
			HandleEvent(null);
	}

	protected virtual void Start()
	{
		if (triggerList.Contains(START_TRIGGER_ID))
			HandleEvent(null);
	}

	protected virtual void OnDestroy()
	{
		UnregisterTriggers(triggerList, HandleEvent);
		if (triggerList.Contains(DESTROY_TRIGGER_ID))
			HandleEvent(null);
	}

	// Subscribes to each listed trigger type on this game object, adding the trigger component when it is missing.
	protected void RegisterTriggers(List<int> in_triggerList, AkTriggerBase.Trigger in_delegate)
	{
		foreach (int id in in_triggerList)
		{
			Type type = TriggerType(id);
			if (type == null)
				continue;
			AkTriggerBase trigger = (AkTriggerBase)GetComponent(type);
			if (trigger == null)
				trigger = (AkTriggerBase)gameObject.AddComponent(type);
			trigger.triggerDelegate += in_delegate;
		}
	}

	protected void UnregisterTriggers(List<int> in_triggerList, AkTriggerBase.Trigger in_delegate)
	{
		foreach (int id in in_triggerList)
		{
			Type type = TriggerType(id);
			AkTriggerBase trigger = type == null ? null : (AkTriggerBase)GetComponent(type);
			if (trigger != null)
				trigger.triggerDelegate -= in_delegate;
		}
	}

	// Trigger ids are Wwise short ids of the trigger type names.
	static Type TriggerType(int id)
	{
		foreach (Type t in typeof(AkTriggerBase).Assembly.GetTypes())
			if (!t.IsAbstract && t.IsSubclassOf(typeof(AkTriggerBase)) && (int)AkUtilities.ShortIDGenerator.Compute(t.Name) == id)
				return t;
		return null;
	}
}

public class AkEvent : AkUnityEventHandler
{
	public int eventID = 0;

	public override void HandleEvent(GameObject in_gameObject)
	{
		GameObject target = (useOtherObject && in_gameObject != null) ? in_gameObject : gameObject;
		AkSoundEngine.PostEvent((uint)eventID, target);
	}
}

public class AkState : AkUnityEventHandler
{
	public int groupID;
	public int valueID;

	public override void HandleEvent(GameObject in_gameObject)
	{
		AkSoundEngine.SetState((uint)groupID, (uint)valueID);
	}
}
