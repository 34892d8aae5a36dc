using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Melrovik.Client.Utils
{
    /// <summary>
    /// Runs tick handlers on UI timers. A handler is unregistered by an equal delegate (same target
    /// and method), or when its owner component is disposed.
    /// </summary>
    public static class GlobalTimer
    {
        const int DefaultInterval = 100;
        static readonly Dictionary<EventHandler, Timer> timers = new Dictionary<EventHandler, Timer>();

        public static void Register(EventHandler handler, IComponent owner)
        {
            Register(handler, owner, DefaultInterval);
        }

        public static void Register(EventHandler handler, IComponent owner, int interval)
        {
            Unregister(handler);
            Timer timer = new Timer();
            timer.Interval = interval;
            timer.Tick += handler;
            timers[handler] = timer;
            if (owner != null)
            {
                owner.Disposed += delegate { Unregister(handler); };
            }
            timer.Start();
        }

        public static void Unregister(EventHandler handler)
        {
            Timer timer;
            if (timers.TryGetValue(handler, out timer))
            {
                timers.Remove(handler);
                timer.Stop();
                timer.Dispose();
            }
        }
    }
}
