/*
 * Two-valued setting. Pessimistic is value zero and therefore the default.
 */
namespace WelroMex.Authorization.Testing
{
    internal enum TestOptimism
    {
        Pessimistic,
        Optimistic
    }
}
