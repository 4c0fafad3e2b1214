/*
 * Measures real seconds between StartEvent and EndEvent for a named event and logs them as a
 * warning; Start must run first, a name can't be started twice before it ends, and ending an
 * unknown name throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Eon
{
	using Assets.Scripts.Common.Etc;

	public class GlobalTimeLogger : Singleton<GlobalTimeLogger>
	{
        private Dictionary<string, float> _events;
		
		private void Start ()
		{
			_events = new Dictionary<string, float>();
		}

        public void StartEvent(string name)
        {
            _events.Add(name, Time.realtimeSinceStartup);
        }

		public void EndEvent(string name)
		{
		    var passedSecond = Time.realtimeSinceStartup - _events[name];
            Debug.LogWarning("Global timer. Event " + name + " finished in " + passedSecond);
            _events.Remove(name);
		}
	}
}
