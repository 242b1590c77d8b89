using System;

namespace WelroMex.New_Business.Contexts
{
    /// <summary>
    /// Marks a class that holds state for one web request; MediatorModule registers each such class
    /// once per request, so everything resolved in that request shares the instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ContextObject : Attribute
    {
    }
}
