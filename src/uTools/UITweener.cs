/*
 * Enums for tweening code: play direction, loop style, shake target and pointer trigger.
 */
using UnityEngine;

namespace uTools
{
	public enum Direction
	{
		/// <summary>
		/// Set to -1 so that Toggle and Forward take 0 and 1.
		/// </summary>
		Reverse = -1,
		Toggle,
		Forward,
	}

	public enum LoopStyle
	{
		Once,
		Loop,
		PingPong,
	}

	public enum ShakeType
	{
		ePosition,
		eScale,
		eRotation,
	}

	public enum Trigger
	{
		OnPointerEnter,
		OnPointerDown,
		OnPointerClick,
		OnPointerUp,
		OnPointerExit,
	}
}
