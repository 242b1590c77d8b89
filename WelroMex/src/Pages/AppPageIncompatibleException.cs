/*
 * Internal exception type that carries no message or data.
 */
using System;

namespace WelroMex.Pages
{
	internal class AppPageIncompatibleException : Exception
	{
		public AppPageIncompatibleException()
		{
		}
	}
}
