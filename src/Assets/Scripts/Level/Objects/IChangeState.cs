/*
 * Exposes one event carrying an Event kind and a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Level.Objects
{
    public interface IChangeState
    {
        event Action<Event, Dictionary<string, object>> ChangeStateEvent;
    }
}
