/*
 * Keeps one multicast delegate per event type. Registering combines an observer into it,
 * unregistering removes it, and Dispatch invokes the whole chain for type T.
 */
using System;
using System.Collections.Generic;

namespace EntityCreator
{
    /// <summary>
    /// Sends an event to every observer registered for its type.
    /// </summary>
    public static class EventDispatcher
    {
        private static Dictionary<Type, Delegate> observers = new Dictionary<Type, Delegate>();

        public static void RegisterObserver<T>(Action<T> observer)
        {
            // When there is no entry yet, current stays null, and Delegate.Combine with null
            // yields the observer alone.
            observers.TryGetValue(typeof(T), out Delegate current);
            // Registering the same observer twice makes it run twice per dispatch.
            observers[typeof(T)] = Delegate.Combine(current, observer);
        }

        public static void UnregisterObserver<T>(Action<T> observer)
        {
            if (observers.TryGetValue(typeof(T), out Delegate current))
            {
                // Removing the last observer stores null, and Dispatch then invokes nothing.
                observers[typeof(T)] = Delegate.Remove(current, observer);
            }
        }

        /// <summary>
        /// The type argument T, not the runtime type, selects the observers.
        /// </summary>
        public static void Dispatch<T>(T data)
        {
            if (observers.TryGetValue(typeof(T), out Delegate current))
            {
                (current as Action<T>)?.Invoke(data);
            }
        }
    }
}
