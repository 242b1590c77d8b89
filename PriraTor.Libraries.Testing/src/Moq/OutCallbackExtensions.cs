/*
 * Lets a Moq setup run a callback that assigns out parameters, which Action-based callbacks cannot
 * do because their parameters cannot be out. Each OutAction delegate type describes one callback
 * shape, either a lone out value or an input argument followed by an out value, and both public
 * overloads pass the delegate through OutCallbackInternal to Moq as an untyped Delegate.
 */
using System;
using Moq;
using Moq.Language;
using Moq.Language.Flow;

namespace Prirator.Libraries.Testing.Moq
{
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

        /// <summary>
        /// Takes object so that both delegate types share one path; the cast cannot fail for the
        /// public callers, since each passes an OutAction.
        /// </summary>
        private static IReturnsThrows<TMock, TReturn> OutCallbackInternal<TMock, TReturn>(ICallback<TMock, TReturn> mock,
            object action)
            where TMock : class
        {
            // Moq's Callback(Delegate) takes a delegate with out parameters (the internal
            // SetCallbackWithArguments this reached by reflection is gone from Moq 4.16).
            return mock.Callback((Delegate) action);
        }
    }
}
