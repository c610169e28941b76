/*
 * Keeps one shared instance per type in a thread-safe static map. Register stores or replaces the
 * instance for T, and Get returns it, or null if nothing is registered. Constants exposes fixed
 * settings read elsewhere.
 */
using WelvoLia.PCPOS.MideFen.MessageEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;

namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
    public static class DependencyService
    {
        private static readonly ConcurrentDictionary<Type, object> Services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T instance) where T : class
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            // The key is the static type argument, so Get must ask with the same type the instance
            // was registered under.
            Services[typeof(T)] = instance;
        }

        public static T? Get<T>() where T : class
        {
            return Services.TryGetValue(typeof(T), out var service) ? service as T : null;
        }
    }

  public class Constants
  {
    public static int logPermission { get { return 0; } }
    public static string BaseAddress { get { return ""; } } 

  }

}
