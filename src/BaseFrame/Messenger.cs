/*
 * Keeps listeners per event name in one static dictionary, stored as plain Delegates of any
 * signature, which stays filled for the whole run. Each dispatch first copies the listeners of the
 * requested type. A listener that adds or removes listeners during a dispatch therefore does not
 * disturb it, and the change shows only in the next dispatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseFrame
{
    /// <summary>
    /// Named events. A dispatch calls each listener of that name and signature; an event nobody
    /// listens to does nothing.
    /// </summary>
    public static class Messenger
    {
        static readonly Dictionary<string, List<Delegate>> _listeners = new Dictionary<string, List<Delegate>>();

        public static void AddListener(string eventName, Action listener)
        {
            if (!_listeners.ContainsKey(eventName))
            {
                _listeners[eventName] = new List<Delegate>();
            }

            _listeners[eventName].Add(listener);
        }

        public static void RemoveListener(string eventName, Action listener)
        {
            if (_listeners.ContainsKey(eventName))
            {
                // List.Remove drops the first equal delegate only, so a listener added twice needs
                // two removes; an emptied list stays in the dictionary.
                _listeners[eventName].Remove(listener);
            }
        }

        public static void DispatchEvent(string eventName)
        {
            foreach (var listener in Listeners<Action>(eventName))
            {
                listener();
            }
        }

        public static void DispatchEvent<T>(string eventName, T arg)
        {
            foreach (var listener in Listeners<Action<T>>(eventName))
            {
                listener(arg);
            }
        }

        public static void DispatchEvent<T1, T2>(string eventName, T1 arg1, T2 arg2)
        {
            foreach (var listener in Listeners<Action<T1, T2>>(eventName))
            {
                listener(arg1, arg2);
            }
        }

        static List<T> Listeners<T>(string eventName) where T : Delegate
        {
            List<Delegate> list;
            // OfType keeps only listeners of that exact delegate type, so an Action listener never
            // runs for DispatchEvent<T>, and an Action<int> is skipped when T is string.
            return _listeners.TryGetValue(eventName, out list) ? list.OfType<T>().ToList() : new List<T>();
        }
    }
}
