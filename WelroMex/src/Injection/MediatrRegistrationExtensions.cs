/*
 * Scans an assembly for MediatR request and notification handlers and registers each one under its
 * interfaces. The optional filter narrows the set, and a null filter keeps every match. It returns
 * the registration builder so the caller can chain further settings.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;
using MediatR;
using System;
using System.Linq;
using System.Reflection;

namespace WelroMex.Injection
{
    public static class MediatrRegistrationExtensions
    {
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterMediatrHandlers(this ContainerBuilder builder, Assembly assembly, Func<Type, bool> filter = null)
        {
            return builder.RegisterAssemblyTypes(assembly)
                .Where(type => type.GetInterfaces().Any(i =>
                    i.IsClosedTypeOf(typeof(IRequestHandler<,>)) ||
                    i.IsClosedTypeOf(typeof(IRequestHandler<>)) ||
                    i.IsClosedTypeOf(typeof(INotificationHandler<>))))
                .Where(f => filter?.Invoke(f) ?? true)
                .AsImplementedInterfaces();
        }
    }
}
