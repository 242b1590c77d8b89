/*
 * Exception with no message or data, built only by its parameterless constructor.
 */
using System;

namespace WelroMex.New_Business.Services
{
    internal class AppPageIncompatibleException : Exception
    {
        public AppPageIncompatibleException()
        {
        }
    }
}
