using System;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// A switch on the type of a value: the first case whose type the value is runs.
    /// </summary>
    public static class TypeSwitch
    {
        public class CaseInfo
        {
            public Type Target { get; set; }
            public Action<object> Action { get; set; }
        }

        /// <summary>
        /// Runs the first case that the type of source is assignable to.
        /// </summary>
        public static void Do(object source, params CaseInfo[] cases)
        {
            // A null source has no type, so no case runs.
            if (source == null)
                return;

            Run(source.GetType(), source, cases);
        }

        /// <summary>
        /// Runs the first case that T is assignable to (the action gets no value).
        /// </summary>
        public static void Do<T>(params CaseInfo[] cases)
        {
            // The action gets null, which Case<T> turns into default(T).
            Run(typeof(T), null, cases);
        }

        public static CaseInfo Case<T>(Action<T> action)
        {
            return new CaseInfo
            {
                Target = typeof(T),
                Action = x => action(x is T t ? t : default(T))
            };
        }

        private static void Run(Type type, object source, CaseInfo[] cases)
        {
            // Order matters because only the first match runs, so list derived types before their
            // base types.
            foreach (var entry in cases)
            {
                // Base classes and interfaces of the type match too.
                if (entry.Target.IsAssignableFrom(type))
                {
                    entry.Action(source);
                    break;
                }
            }
        }
    }
}
