using Autofac;

namespace WelroMex.Injection
{
    /// <summary>
    /// Autofac module providing web interface services
    /// </summary>
    public class InterfaceModule : Module
    {
    }
}
