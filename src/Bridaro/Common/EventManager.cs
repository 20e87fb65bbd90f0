/*
 * Static helpers that raise an Action with zero, one or two arguments. Each logs a spam-level
 * message first, and when the delegate is null, meaning nothing subscribed, each logs that and
 * returns without invoking anything.
 */
using System;

namespace Bridaro.Common
{
    public class EventManager
    {
        public EventManager()
        {
        }

        public static Action<bool> DebugSquaresToggleEvent { get; set; }

        public static void Fire(Action theEvent)
        {
            // The delegate arrives as a parameter, so the null check and the call use the same
            // reference; an unsubscribe on the source field in between cannot make the call throw.
            if (null == theEvent)
            {
                Logger.Spam("EventManager.Fire() told to fire an event without subscribers");
                return;
            }

            // Method names a single target, so with several subscribers only one method name
            // appears in the log.
            Logger.Spam("EventManager.Fire() firing {0}", theEvent.Method.Name);
            theEvent();
        }

        public static void Fire<T>(Action<T> theEvent, T theArg)
        {
            if (null == theEvent)
            {
                // The argument is still formatted for the log even though nothing is invoked.
                Logger.Spam("EventManager.Fire({0}) told to fire an event without subscribers", Convert.ToString(theArg));
                return;
            }

            // The format places the argument at {1} and the method name at {0}.
            Logger.Spam("EventManager.Fire({1}) firing {0}", theEvent.Method.Name, Convert.ToString(theArg));
            theEvent(theArg);
        }

        public static void Fire<T1, T2>(Action<T1, T2> theEvent, T1 arg1, T2 arg2)
        {
            if (null == theEvent)
            {
                Logger.Spam("EventManager.Fire({0}, {1}) told to fire an event without subscribers", Convert.ToString(arg1), Convert.ToString(arg2));
                return;
            }

            Logger.Spam("EventManager.Fire({1}, {2}) firing {0}", theEvent.Method.Name, Convert.ToString(arg1), Convert.ToString(arg2));
            theEvent(arg1, arg2);
        }
    }
}
