/*
 * Extension methods that walk a transform hierarchy and convert a Unity Touch into an iPhoneTouch.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Common.Etc
{
	public static class Extensions
	{
		/// <summary>
		/// Collects descendants level by level and leaves out root itself. A root with children A
		/// and B, where A has child C, gives [A, B, C]. The two working lists swap roles each pass,
		/// and the old one is cleared for reuse.
		/// </summary>
		public static Transform[] GetAllChildren(this Transform root)
		{
			var result = new List<Transform>();
			var current = new List<Transform>();
			var next = new List<Transform>();
			current.Add(root);
			while (current.Count > 0)
			{
				foreach (var parent in current)
				{
					next.AddRange(parent.Cast<Transform>());
				}
				result.AddRange(next);
				var previous = current;
				current = next;
				(next = previous).Clear();
			}
			return result.ToArray();
		}

		/// <summary>
		/// prevPos defaults to zero, which makes deltaPosition equal to position. The phase is cast
		/// by numeric value, so it relies on the two enums sharing values.
		/// </summary>
		public static iPhoneTouch ToEmulTouch(this Touch touch, Vector2 prevPos = default(Vector2))
		{
			return new iPhoneTouch
				{
					position = touch.position,
					prevPosition = prevPos,
					deltaPosition = touch.position - prevPos,
					timeDelta = touch.deltaTime,
					phase = (iPhoneTouchPhase)touch.phase
				};
		}
	}
}
