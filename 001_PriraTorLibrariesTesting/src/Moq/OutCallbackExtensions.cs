using System.Reflection;
using Moq;
using Moq.Language;
using Moq.Language.Flow;

namespace Prirator.Libraries.Testing.Moq
{
    /// <summary>
    /// Lets a Moq setup run a callback that assigns an out parameter, which the plain Callback
    /// overloads cannot express with these delegate shapes.
    /// </summary>
    public static class OutCallbackExtensions
    {
        public delegate void OutAction<TOut>(out TOut outVal);

        public delegate void OutAction<in T1, TOut>(T1 arg1, out TOut outVal);

        public static IReturnsThrows<TMock, TReturn> OutCallback<TMock, TReturn, TOut>(
            this ICallback<TMock, TReturn> mock, OutAction<TOut> action)
            where TMock : class
        {
            return OutCallbackInternal<TMock, TReturn>(mock, action);
        }

        public static IReturnsThrows<TMock, TReturn> OutCallback<TMock, TReturn, T1, TOut>(
            this ICallback<TMock, TReturn> mock, OutAction<T1, TOut> action)
            where TMock : class
        {
            return OutCallbackInternal<TMock, TReturn>(mock, action);
        }

        private static IReturnsThrows<TMock, TReturn> OutCallbackInternal<TMock, TReturn>(ICallback<TMock, TReturn> mock,
            object action)
            where TMock : class
        {
            var mockAssembly = ((IFluentInterface) mock).GetType().Assembly;

            // Reaches a non-public Moq method by reflection, so this depends on Moq keeping the
            // type name "Moq.MethodCall" and that method; if either changes, GetType or GetMethod
            // returns null and the call below throws.
            var methodInfo = mockAssembly.GetType("Moq.MethodCall").GetMethod("SetCallbackWithArguments",
                BindingFlags.NonPublic | BindingFlags.Instance);

            methodInfo.Invoke(mock, new object[] {action});
            // Returns the same setup object so Returns or Throws can be chained after the
            // callback.
            return mock as IReturnsThrows<TMock, TReturn>;
        }
    }
}
