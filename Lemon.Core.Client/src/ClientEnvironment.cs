using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace Lemon.Core.Client
{
    /// <summary>
    /// Process-wide client state: one value per type (user, ledger, device, version), the
    /// settings folder name and the child processes to end on exit.
    /// </summary>
    public static class ClientEnvironment
    {
        private static readonly ConcurrentDictionary<Type, object> _values = new ConcurrentDictionary<Type, object>();

        public static string ConfigPath { get; set; }

        public static ICollection<Process> ChildProcesses { get; } = new List<Process>();

        /// <summary>
        /// default(T) when no value of that type is set.
        /// </summary>
        public static T Get<T>()
        {
            return _values.TryGetValue(typeof(T), out var value) ? (T)value : default(T);
        }

        public static void Set<T>(T value)
        {
            _values[typeof(T)] = value;
        }

        /// <summary>
        /// Replaces the value of its type; false when no value was set before, so there was
        /// nothing to refresh.
        /// </summary>
        public static bool Refresh<T>(T value)
        {
            var existed = _values.ContainsKey(typeof(T));
            _values[typeof(T)] = value;
            return existed;
        }
    }
}
