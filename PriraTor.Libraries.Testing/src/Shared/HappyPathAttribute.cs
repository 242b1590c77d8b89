/*
 * Attribute with no arguments that gives each marked xUnit test one fixed trait pair.
 */
using System;
using System.Collections.Generic;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace PriraTor.Libraries.Testing.Shared
{
    /// <summary>
    /// The "+" separates a nested type in a reflection type name, so renaming the namespace, class
    /// or assembly without changing these strings stops xUnit from finding the discoverer.
    /// </summary>
    [TraitDiscoverer("PriraTor.Libraries.Testing.Shared.HappyPathAttribute+Discoverer", "PriraTor.Libraries.Testing")]
    public class HappyPathAttribute : Attribute, ITraitAttribute
    {
        // xUnit reads a trait only through the discoverer its attribute names: Category=HappyPath.
        public class Discoverer : ITraitDiscoverer
        {
            public IEnumerable<KeyValuePair<string, string>> GetTraits(IAttributeInfo traitAttribute)
            {
                yield return new KeyValuePair<string, string>("Category", "HappyPath");
            }
        }
    }
}
