// Stand-in for the UIEventDelegate asset (inspector event lists): the reorderable list of EventDelegate entries shown in the inspector.
using System;
using System.Collections.Generic;

[Serializable]
public class ReorderableEventList
{
	public List<UIEventDelegate.EventDelegate> List = new List<UIEventDelegate.EventDelegate>();
}
