/*
 * Null-checked delegate invokers: each Exec overload does nothing when the callback is null and
 * otherwise calls it with the given values.
 */
using System;

namespace Assets.Scripts.Common.Etc
{
	public static class Actions
	{
		public static void Exec(Action callback)
		{
			if (callback == null)
			{
				return;
			}

			callback();
		}

		/// <summary>
		/// This is an extension method, as is the Action&lt;bool, int&gt; overload, so a possibly
		/// null callback can be written as callback.Exec(true). The other overloads need
		/// Actions.Exec(callback, ...).
		/// </summary>
		public static void Exec(this Action<bool> callback, bool value1)
		{
			if (callback == null)
			{
				return;
			}

			callback(value1);
		}

		public static void Exec(this Action<bool, int> callback, bool value1, int value2)
		{
			if (callback == null)
			{
				return;
			}

			callback(value1, value2);
		}

		public static void Exec(Action<bool, bool> callback, bool value1, bool value2)
		{
			if (callback == null)
			{
				return;
			}

			callback(value1, value2);
		}

		public static void Exec(Action<bool, bool, bool> callback, bool value1, bool value2, bool value3)
		{
			if (callback == null)
			{
				return;
			}

			callback(value1, value2, value3);
		}

		public static void Exec(Action<String, bool> callback, String value1, bool value2)
		{
			if (callback == null)
			{
				return;
			}

			callback(value1, value2);
		}
	}
}
