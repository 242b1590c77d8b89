using System;
using Xunit.Sdk;

namespace PriraTor.Libraries.Testing.Shared
{
    /// <summary>
    /// Marks a test with an xUnit trait so happy-path tests can be filtered.
    /// </summary>
    public class HappyPathAttribute : Attribute, ITraitAttribute
    {
    }
}
