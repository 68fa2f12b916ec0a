/*
 * Empty PropertyAttribute tagging int signal fields, as on EventSignalBroadcast.
 */
using UnityEngine;

namespace ZalmeLio
{
	public class EventSignalAttribute : PropertyAttribute {}
}
