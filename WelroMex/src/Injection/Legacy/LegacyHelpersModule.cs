/*
 * Registers LegacyEncryptionHelper as the IEncryptionHelper service with Autofac, and
 * SingleInstance makes every resolution share one object per container.
 */
using Autofac;
using PriraTor.WebApps.Encryption;
using WelroMex.New_Core.Types;

namespace WelroMex.Injection.Legacy
{
    /// <summary>
    ///     Supplies legacy helpers as Autofac dependencies
    /// </summary>
    public class LegacyHelpersModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LegacyEncryptionHelper>().As<IEncryptionHelper>().SingleInstance();
        }
    }
}
