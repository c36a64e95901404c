using UnityEngine;
using ZALVATIA;

/// <summary>
/// Timeline event data.
/// </summary>
public class TimelineEventData : MonoBehaviour
{
	/// <summary>
	/// The event ID.
	/// </summary>
	public string eventID;

}
