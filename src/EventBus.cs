/*
 * Static publish-subscribe hub keyed by the exact event class. All subscribers of one class are
 * stored as a single multicast delegate, and Publish invokes them synchronously in subscription
 * order.
 */
using System;
using System.Collections.Generic;

public static class EventBus
{
    private static Dictionary<Type, Delegate> _eventHandlers = new Dictionary<Type, Delegate>();

    public static void Subscribe<T>(Action<T> callback) where T : GameEvent {
        Type eventType = typeof(T);
        if (_eventHandlers.ContainsKey(eventType)) {
            _eventHandlers[eventType] = Delegate.Combine(_eventHandlers[eventType], callback);
        }
        else {
            _eventHandlers[eventType] = callback;
        }
    }

    /// <summary>
    /// Delegate.Remove drops the most recent matching subscription. When none remain, the key is
    /// removed so Publish finds nothing.
    /// </summary>
    public static void Unsubscribe<T>(Action<T> callback) where T : GameEvent {
        Type eventType = typeof(T);
        if (_eventHandlers.ContainsKey(eventType)) {
            var currentDel = Delegate.Remove(_eventHandlers[eventType], callback);
            if (currentDel == null) {
                _eventHandlers.Remove(eventType);
            }
            else {
                _eventHandlers[eventType] = currentDel;
            }
        }
    }
    public static void Publish<T>(T gameEvent) where T : GameEvent {
        // typeof(T) is the compile-time type, so publishing a derived event through a
        // GameEvent-typed variable reaches only GameEvent subscribers.
        Type eventType = typeof(T);
        if (_eventHandlers.ContainsKey(eventType)) {
            Action<T> callback = _eventHandlers[eventType] as Action<T>;
            callback?.Invoke(gameEvent);
        }
    }
}
