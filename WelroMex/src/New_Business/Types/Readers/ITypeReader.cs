using System.IO;

namespace WelroMex.New_Business.Types.Readers
{
    /// <summary>
    /// Read and Write must use the same format, so that anything Write produces can be read back by
    /// Read as an equal value of T.
    /// </summary>
    public interface ITypeReader<T>
    {
        /// <summary>
        /// When implemented in a derived class, reads a type from the supplied stream
        /// </summary>
        /// <param name="stream">The stream to write the type to.</param>
        T Read(Stream stream);

        /// <summary>
        /// When implemented in a derived class, writes a type to the supplied stream.
        /// </summary>
        /// <param name="input">Th type the serialise to the supplied stream</param>
        /// <param name="stream">The stream to write the type to</param>
        void Write(T input, Stream stream);
    }
}
