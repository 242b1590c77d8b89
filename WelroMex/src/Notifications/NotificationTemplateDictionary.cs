/*
 * Maps placeholder keys to functions that produce their replacement text when a template is
 * rendered.
 */
using System;
using System.Collections.Generic;

namespace WelroMex.Notifications
{
    public class NotificationTemplateDictionary : Dictionary<string, Func<string>>
    {

    }
}
