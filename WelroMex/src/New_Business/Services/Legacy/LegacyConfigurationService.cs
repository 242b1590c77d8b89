/*
 * Exposes the cached settings store as configuration models and writes edits back to it. Each Get
 * copies cached values into a new model and decrypts any stored password. Each Save copies model
 * values onto the cache, encrypts a supplied password and then calls Save on the settings manager.
 * Notification settings are the one case where the cached object is replaced by a freshly
 * converted one rather than edited field by field.
 */
using System;
using PriraTor.WebApps.Encryption;
using WelroMex.Administration;
using WelroMex.Interfaces.Services;
using WelroMex.New_Core.Types.Configuration;

namespace WelroMex.New_Business.Services.Legacy
{
    /// <summary>
    /// Maps between the cached settings store and the configuration models. Each Save method edits
    /// the cached objects in place and then persists the whole settings store.
    /// </summary>
    public class LegacyConfigurationService: IConfigurationService
    {
        /// <summary>
        /// Shared by every method: Gets read from _settings.Cached, and Saves change it and then
        /// persist it.
        /// </summary>
        private readonly SettingsManager _settings;
        /// <summary>
        /// Decrypts stored passwords on read and encrypts new ones on save, so the cache only ever
        /// receives encrypted password text from this class.
        /// </summary>
        private readonly IEncryptionHelper _encryptionHelper;

        public LegacyConfigurationService(SettingsManager settings, IEncryptionHelper encryptionHelper)
        {
            _settings = settings;
            _encryptionHelper = encryptionHelper;
        }

        
        
        
        ///////////////////////////////////////////////////////////
        ///Integration Settings
        //Connection to connect to PriraTor server
        
        public ConnectorSettings GetConnectorSettings()
        {
            // The returned model is a copy, so editing it changes nothing in the cache until
            // SaveConnectorSettings is called.
            var settings = _settings.Cached.IntegrationSettings;
            return new ConnectorSettings
            {
                Endpoint = settings.Endpoint,
                ApiKey = settings.ApiKey,
                Enabled = settings.Enabled
            };
        }

        /// <summary>
        /// All three fields are copied as given; unlike the password fields elsewhere, a null
        /// Endpoint or ApiKey here does overwrite the stored value.
        /// </summary>
        public void SaveConnectorSettings(ConnectorSettings newSettings)
        {
            var oldSettings = _settings.Cached.IntegrationSettings;
            oldSettings.Endpoint = newSettings.Endpoint;
            oldSettings.ApiKey = newSettings.ApiKey;
            oldSettings.Enabled = newSettings.Enabled;

            // Save runs only after every field is assigned, so the persisted store holds the
            // complete update.
            _settings.Save();
        }

        
        
        
        ///////////////////////////////////////////////////////////
        ///Notification Settings
        //Used to send an email from the server
        
        public NotificationSettings GetNotificationSettings()
        {   
            var settings = _settings.Cached.NotificationSettings;
            // The stored RemindDays and RemindTime fields appear on the model as ReminderDays and
            // ReminderTime, and the SMTP password is returned decrypted.
            return new NotificationSettings
            {
                CheckRejectedInterval = settings.CheckRejectedInterval,
                CheckPendingInterval = settings.CheckPendingInterval,
                EmailUrl = settings.EmailUrl,
                SmtpFromAdddress = settings.SmtpFromAdddress,
                SmtpHostName = settings.SmtpHostName,
                SmtpPassword = _encryptionHelper.Decrypt(settings.SmtpPassword),
                SmtpPort = settings.SmtpPort,
                SmtpUsername = settings.SmtpUsername,
                SmtpSecurity = settings.SmtpSecurity,
                TemplateDirectory = settings.TemplateDirectory,
                ReminderDays = settings.RemindDays,
                ReminderTime = settings.RemindTime
            };
        }

        public void SaveNotificationSettings(NotificationSettings settings)
        {   
            // The cached notification object is replaced outright. ConvertNotifcationSettings
            // seeds the replacement with the stored password, so a null password in the model
            // still leaves the saved password intact.
            _settings.Cached.NotificationSettings = ConvertNotifcationSettings(settings);
            _settings.Save();
        }

        /// <summary>
        /// Builds the stored form of the notification settings from a model. It reads the cache for
        /// the current password but never writes to the cache or persists anything.
        /// </summary>
        public PriraTor.WebApps.Administration.Infrastructure.Models.NotificationSettings
            ConvertNotifcationSettings(NotificationSettings settings)
        {
            // A new object over the stored password: a test notification's settings reach the cache only
            // when they are saved.
            var converted = new PriraTor.WebApps.Administration.Infrastructure.Models.NotificationSettings { SmtpPassword = _settings.Cached.NotificationSettings.SmtpPassword };
            converted.SmtpHostName = settings.SmtpHostName;
            converted.CheckPendingInterval = settings.CheckPendingInterval;
            converted.CheckRejectedInterval = settings.CheckRejectedInterval;
            converted.EmailUrl = settings.EmailUrl;
            converted.SmtpFromAdddress = settings.SmtpFromAdddress;
            
            // A null password means keep the stored one, so forms can leave the field empty
            // without clearing it.
            if(settings.SmtpPassword != null)
                converted.SmtpPassword = _encryptionHelper.Encrypt(settings.SmtpPassword);
            
            converted.SmtpPort = settings.SmtpPort;
            converted.SmtpUsername = settings.SmtpUsername;
            converted.SmtpSecurity = settings.SmtpSecurity;
            converted.TemplateDirectory = settings.TemplateDirectory;
            // A null day list is stored as empty so readers never see null.
            converted.RemindDays = settings.ReminderDays ?? Array.Empty<string>();
            // RemindTime is copied as given, with no null substitution like the one applied to the
            // day list.
            converted.RemindTime = settings.ReminderTime;
            
            return converted;
        }

        
        
        
        ///////////////////////////////////////////////////////////
        ///Authentication Settings
        //Used to connect to ldap or eis for document history
        
        public AuthenticationSettings GetAuthenticationSettings()
        {
            var settings = _settings.Cached.AuthenticationSettings;
            // The binding password is decrypted here, so the model carries plain text while the
            // cache keeps the encrypted value.
            return new AuthenticationSettings
            {
                Provider = settings.Provider,
                BindingPassword = _encryptionHelper.Decrypt(settings.BindingPassword),
                BindingUsername = settings.BindingUsername,
                ServerAddress = settings.ServerAddress,
                ServiceKey = settings.ServiceKey,
                BaseOU = settings.BaseOU,
                EnforcePasswordComplexity = settings.EnforcePasswordComplexity
            };
        }

        public void SaveAuthenticationSettings(AuthenticationSettings settings)
        {
            // Unlike the notification save, the cached authentication object is edited in place.
            var oldSettings = _settings.Cached.AuthenticationSettings;
            
            // Null leaves the stored binding password unchanged.
            if(settings.BindingPassword != null)
                oldSettings.BindingPassword = _encryptionHelper.Encrypt(settings.BindingPassword);
            
            oldSettings.ServerAddress = settings.ServerAddress;
            oldSettings.BindingUsername = settings.BindingUsername;
            oldSettings.Provider = settings.Provider;
            oldSettings.ServiceKey = settings.ServiceKey;
            oldSettings.BaseOU = settings.BaseOU;
            oldSettings.EnforcePasswordComplexity = settings.EnforcePasswordComplexity;

            _settings.Save();
        }

        
        
        
        ///////////////////////////////////////////////////////////
        ///General Settings
        //Global misc settings
        
        public GeneralSettings GetGeneralSettings()
        {
            var settings = _settings.Cached.GeneralSettings;
            // Because SaveGeneralSettings treats a null password as "keep", saving a model fetched
            // here without changes preserves the stored admin password. For example, if the stored
            // value is encrypted text X, Get returns null, Save skips the encrypt step, and X
            // remains.
            return new GeneralSettings{
                AdminPassword =  null, //Don't provide this out.
                OtherAdminUsers = settings.OtherAdminUsers,
                ShowRiaSearchBox = settings.ShowRiaSearchBox,
                QueueScannerInterval = settings.QueueScannerInterval
            };
        }

        public void SaveGeneralSettings(GeneralSettings settings)
        {
            // Edits the cached general settings object in place, then persists the whole store
            // below.
            var oldSettings = _settings.Cached.GeneralSettings;
            
            // Null keeps the existing admin password; any other value is encrypted before storing.
            if(settings.AdminPassword != null)
                oldSettings.AdminPassword = _encryptionHelper.Encrypt(settings.AdminPassword);
            
            // OtherAdminUsers is assigned as given, with no null check.
            oldSettings.OtherAdminUsers = settings.OtherAdminUsers;
            oldSettings.ShowRiaSearchBox = settings.ShowRiaSearchBox;
            oldSettings.QueueScannerInterval = settings.QueueScannerInterval;

            // Persists the store only after the optional password update and the three plain
            // fields have all been applied.
            _settings.Save();
        }
    }
}
