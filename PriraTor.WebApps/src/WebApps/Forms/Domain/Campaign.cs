/*
 * Event-sourced campaign: each public method checks the current state and returns quietly when
 * nothing would change. Otherwise it raises one event through ApplyChange, and the matching Apply
 * method updates the private fields. Those fields change only in the Apply methods, so the checks
 * always see the state that the raised events describe.
 */
using System;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Forms.Domain.Events.Campaign;

namespace PriraTor.WebApps.Forms.Domain
{
    /// <summary>
    /// A named group of forms of one page, open or closed, with an optional expiry.
    /// </summary>
    public class Campaign : AggregateRoot
    {
        private string _name;
        private bool _closed;
        private DateTimeOffset? _expiry;

        private Campaign()
        {
        }

        /// <summary>
        /// Id is set before the creation event so that its Apply step can keep it. A given expiry
        /// then goes through SetExpiry and raises CampaignExpirySet.
        /// </summary>
        public Campaign(Guid id, string pageId, string name, DateTimeOffset? expiry)
        {
            Id = id;
            ApplyChange(new CampaignCreated { PageId = pageId, Name = name });
            if (expiry.HasValue)
                SetExpiry(expiry.Value);
        }

        public void Rename(string name)
        {
            if (_name == name)
                return;
            ApplyChange(new CampaignRenamed { Name = name });
        }

        public void Close()
        {
            if (_closed)
                return;
            ApplyChange(new CampaignClosed());
        }

        public void Open()
        {
            if (!_closed)
                return;
            ApplyChange(new CampaignOpened());
        }

        /// <summary>
        /// The first expiry raises CampaignExpirySet and later ones raise CampaignExpiryChanged.
        /// For example, starting with none and setting X, then Y, then Y again raises Set, then
        /// Changed, then nothing.
        /// </summary>
        public void SetExpiry(DateTimeOffset expiry)
        {
            if (_expiry == expiry)
                return;
            if (_expiry.HasValue)
                ApplyChange(new CampaignExpiryChanged { Expiry = expiry });
            else
                ApplyChange(new CampaignExpirySet { Expiry = expiry });
        }

        public void RemoveExpiry()
        {
            if (!_expiry.HasValue)
                return;
            ApplyChange(new CampaignExpiryRemoved());
        }

        private void Apply(CampaignCreated e)
        {
            // Takes the event's aggregate id when the event carries one; otherwise keeps the Id
            // the constructor set.
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            _name = e.Name;
        }

        private void Apply(CampaignRenamed e) => _name = e.Name;

        private void Apply(CampaignClosed e) => _closed = true;

        private void Apply(CampaignOpened e) => _closed = false;

        private void Apply(CampaignExpirySet e) => _expiry = e.Expiry;

        private void Apply(CampaignExpiryChanged e) => _expiry = e.Expiry;

        private void Apply(CampaignExpiryRemoved e) => _expiry = null;
    }
}
