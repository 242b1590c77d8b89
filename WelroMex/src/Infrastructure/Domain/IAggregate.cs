/*
 * Marks a domain aggregate, which must expose only a string identifier.
 */
namespace WelroMex.Infrastructure.Domain
{
    internal interface IAggregate
    {
        string Id { get; }
    }
}
