/*
 * Each marker status is a distinct bit, so statuses combine with bitwise OR: Public (1) | Shared
 * (4) = 5. Default (0) has no bit set.
 */
using UnityEngine;

using IXNOTOR;

using UnityThreading;

namespace UnitySlippyMap
{
	public enum MarkerStatusFlag
	{
		Default = 0,
		Public = 1 << 0,
		Private = 1 << 1,
		Shared = 1 << 2,
		Published = 1 << 3,
		Mute = 1 << 4,
		Borne = 1 << 5,
		InSitu = 1 << 6,
		Ambient = 1 << 7,
		Information = 1 << 8,
		Once = 1 << 9,
		Synchro = 1 << 10,
		StreamLive = 1 << 11,
	}
}
