/*
 * Notification switches for dispatch, reject, approved and reminder events, plus an integer
 * ReminderDays value.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Notifications
    {
        public bool EnableDispatch { get; set; }  
        public bool EnableReject { get; set; }  
        public bool EnableApproved { get; set; }  
        public bool EnableReminder { get; set; }
        public int ReminderDays { get; set; }
    }
}
