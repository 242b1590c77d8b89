/*
 * Runs an action on an object and returns the same object, so setup can be chained inside an
 * expression.
 */
using System;

namespace WelroMex.Types.Helpers
{
    public static class ObjectExtensions
    {
        public static T PostConstruction<T>(this T @object, Action<T> actions)
        {
            actions(@object);
            return @object;
        }
    }
}
