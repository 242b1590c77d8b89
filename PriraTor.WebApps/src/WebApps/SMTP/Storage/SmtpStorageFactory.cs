/*
 * Hands out SmtpStorage instances from the delegate given at construction, so that delegate
 * decides whether instances are new or shared.
 */
using System;

namespace PriraTor.WebApps.SMTP.Storage
{
    public class SmtpStorageFactory : ISmtpStorageFactory
    {
        private readonly Func<SmtpStorage> _create;

        public SmtpStorageFactory(Func<SmtpStorage> create)
        {
            _create = create;
        }

        public SmtpStorage Create()
        {
            return _create();
        }
    }
}
