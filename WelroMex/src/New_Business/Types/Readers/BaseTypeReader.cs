/*
 * Base for readers that read and write one interface type through a concrete class. Subclasses
 * implement Read and a typed Write, and the public Write checks the runtime type before delegating
 * to the typed one.
 */
namespace WelroMex.New_Business.Types.Readers
{
    using global::System;
    using global::System.IO;

    /// <summary>
    /// Base Type Reader
    /// </summary>
    /// <typeparam name="TInterface">The type to read</typeparam>
    public abstract class BaseTypeReader<TInterface, TConcrete> : ITypeReader<TInterface>
        where TConcrete : class, TInterface
    {
        public abstract TInterface Read(Stream stream);

        public void Write(TInterface input, Stream stream)
        {
            if (!(input is TConcrete concreteInput))
            {
                throw new ArgumentException($"Expected type of {typeof(TConcrete).Name}, but got {input.GetType().Name}", nameof(input));
            }

            // The swapped argument order selects the protected typed overload rather than this
            // method.
            this.Write(stream, concreteInput);

        }

        protected abstract void Write(Stream stream, TConcrete input);
    }
}
