/*
 * Drives the form and campaign domain objects directly, checking each one's Status and the event
 * types returned by GetChanges after a chain of calls. submitted() gives the form tests their
 * common starting point: a form that has gone through Submit and then Submitted.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Forms.Domain;
using PriraTor.WebApps.Forms.Domain.Events.Campaign;
using PriraTor.WebApps.Forms.Domain.Events.Form;
using FormStatus = PriraTor.WebApps.Forms.Queries.FormStatus;
using Xunit;

namespace WelroMex.Tests.Forms
{
    /// <summary>
    /// The rules of a form's review (hold, release, approve, reject, delete) and of a campaign's expiry. A form
    /// reaches review only through a submission, which the licence's forms quota allows, so these run on the
    /// domain itself.
    /// </summary>
    public class ManagementRuleTests
    {
        /// <summary>
        /// Builds a form ready for review: Submit followed by Submitted with the same submission
        /// id, without which PutOnHold, Approve and Reject refuse the form.
        /// </summary>
        private static Form submitted()
        {
            var form = new Form(Guid.NewGuid(), "orders", "TOKEN00001");
            var submission = Guid.NewGuid();
            form.Submit(submission, "alice");
            form.Submitted(submission);
            return form;
        }

        [Fact]
        public void AHeldFormIsReleasedByApprovalOrRejection()
        {
            var approved = submitted();
            approved.PutOnHold();
            Assert.Equal(FormStatus.Held, approved.Status);
            approved.Approve("admin");
            approved.Approved();
            Assert.Equal(FormStatus.Approved, approved.Status);
            // Skip(4) passes over the four events raised before Approve, so the comparison sees
            // only what approval added: the hold is released first, then come the two approval
            // events in order.
            Assert.Equal(new[] { typeof(HoldOnFormReleased), typeof(FormApproving), typeof(FormApproved) }, approved.GetChanges().Skip(4).Select(e => e.GetType()));

            var rejected = submitted();
            rejected.PutOnHold();
            rejected.Reject("admin", "Missing signature");
            // A rejection leaves the form as IncompleteForm rather than a rejected status, and the
            // comment travels on the FormRejected event.
            Assert.Equal(FormStatus.IncompleteForm, rejected.Status);
            Assert.Equal("Missing signature", rejected.GetChanges().OfType<FormRejected>().Single().Comment);
            Assert.Contains(rejected.GetChanges(), e => e is HoldOnFormReleased);
        }

        [Fact]
        public void ReviewStepsRefuseAFormInTheWrongState()
        {
            var saved = new Form(Guid.NewGuid(), "orders", "TOKEN00002");
            // A form that was only constructed, never submitted, refuses every review step with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => saved.Approve("admin"));
            Assert.Throws<InvalidOperationException>(() => saved.Reject("admin", null));
            Assert.Throws<InvalidOperationException>(() => saved.PutOnHold());
            // ReleaseHold needs a held form and Approved needs a prior Approve, so a freshly
            // submitted form refuses both.
            Assert.Throws<InvalidOperationException>(() => submitted().ReleaseHold());
            Assert.Throws<InvalidOperationException>(() => submitted().Approved());

            // Deleting works in any state, once.
            saved.Delete();
            // The repeated Delete raises nothing, which is why exactly one FormDeleted is
            // expected.
            saved.Delete();
            Assert.Equal(FormStatus.Deleted, saved.Status);
            Assert.Single(saved.GetChanges().OfType<FormDeleted>());
        }

        [Fact]
        public void ACampaignExpirySetChangedAndRemovedOnlyWhenItDiffers()
        {
            var expiry = new DateTimeOffset(2030, 1, 1, 0, 0, 0, TimeSpan.Zero);
            var campaign = new Campaign(Guid.NewGuid(), "orders", "Spring", expiry);
            campaign.SetExpiry(expiry);
            campaign.SetExpiry(expiry.AddDays(1));
            campaign.RemoveExpiry();
            campaign.RemoveExpiry();
            campaign.Close();
            campaign.Close();
            campaign.Open();
            // The second RemoveExpiry and the second Close leave the state as it is and add no
            // event, and moving an expiry that is already set raises CampaignExpiryChanged rather
            // than another CampaignExpirySet.
            Assert.Equal(new[] { typeof(CampaignCreated), typeof(CampaignExpirySet), typeof(CampaignExpiryChanged), typeof(CampaignExpiryRemoved), typeof(CampaignClosed), typeof(CampaignOpened) },
                campaign.GetChanges().Select(e => e.GetType()));
        }
    }
}
