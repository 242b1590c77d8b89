using Serilog;
using System;

namespace WelroMex.New_Core.Mediator
{
    /// <summary>
    /// Denote a class as being metered, and subject to metrics measurement and publishing on execution.
    /// Decorating attribute for reference only (currently done by convention)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class Metered : Attribute
    {
        /// <summary>
        /// Takes no arguments and holds no data. Applying it does not by itself change how a class
        /// is metered.
        /// </summary>
        public Metered()
        {

        }
    }
}
