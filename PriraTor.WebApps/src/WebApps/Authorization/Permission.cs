/*
 * An immutable permission record. Its four values are fixed when it is built and only read
 * afterwards.
 */
using PriraTor.WebApps.Authorization.Agents;

namespace PriraTor.WebApps.Authorization
{
    public class Permission : IPermission
    {
        /// <summary>
        /// This constructor is private, so every instance comes from Create.
        /// </summary>
        private Permission(IAgent agent, string resource, string operation, bool grant)
        {
            Agent = agent;
            Resource = resource;
            Operation = operation;
            Grant = grant;
        }

        public IAgent Agent { get; }

        public string Resource { get; }

        public string Operation { get; }

        public bool Grant { get; }

        /// <summary>
        /// A permission grants unless it is created with grant false.
        /// </summary>
        public static Permission Create(IAgent agent, string resource, string operation, bool grant = true)
        {
            // Passing grant false makes a denial for the same agent, resource and operation.
            return new Permission(agent, resource, operation, grant);
        }
    }
}
