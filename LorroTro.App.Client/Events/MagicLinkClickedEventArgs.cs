/*
 * Event data for a magic-link result: a completion flag, the username and the verification UUID.
 */
using System;

namespace LorroTro.App.Client.Events
{
    public class MagicLinkClickedEventArgs : EventArgs
    {
        public bool Completed { get; set; }
        public string Username { get; set; }
        public Guid VerificationUUID { get; set; }
    }
}
