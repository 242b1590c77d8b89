/*
 * One stored application key: its id, owning user, enabled flag and UTC creation time.
 */
using System;

namespace WelroMex.Authentication.ApplicationKeys
{

       public class BasicApplicationKeyInstanceModel
        {
                public string Id { get; set; }

                public string User { get; set; }

                public bool Enabled { get; set; }

                public DateTime Created { get; set; }
        }
}
