// Stand-in for the maker's cloud service: the records it keeps, saved as JSON.
using System;
using System.Collections.Generic;
using LorroTro.Api.Entities;
using LorroTro.Api.Private.Entities;

namespace LorroTro.Api.Cloud
{
    /// <summary>Everything the cloud knows.</summary>
    internal class CloudState
    {
        public long Seq { get; set; }
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<Session> Sessions { get; set; } = new List<Session>();
        public List<Verification> Verifications { get; set; } = new List<Verification>();
        public List<CloudMail> Outbox { get; set; } = new List<CloudMail>();
        public List<SetupToken> SetupTokens { get; set; } = new List<SetupToken>();
        public List<DeviceRecord> Devices { get; set; } = new List<DeviceRecord>();
        public List<GroupRecord> Groups { get; set; } = new List<GroupRecord>();
        public List<TimerRecord> Timers { get; set; } = new List<TimerRecord>();
        public List<BoostRecord> Boosts { get; set; } = new List<BoostRecord>();
        public List<HistoryRecord> History { get; set; } = new List<HistoryRecord>();
        public List<SupportTicket> Tickets { get; set; } = new List<SupportTicket>();

        /// <summary>Latest firmware per device type.</summary>
        public Dictionary<string, string> LatestFirmware { get; set; } = new Dictionary<string, string>
        {
            ["MINI"] = "1.4.0", ["POWER"] = "1.4.0", ["GLASS"] = "2.2.0", ["LEGACY"] = "1.0.9", ["HOME"] = "1.0.9", ["LORROTRO2"] = "3.1.0"
        };
    }

    internal class Account
    {
        public UserInfoEntity Profile { get; set; }
        public string Salt { get; set; }
        public string PasswordHash { get; set; }
    }

    /// <summary>An active login: one grant of tokens to an app.</summary>
    internal class Session
    {
        public Guid UUID { get; set; }
        public Guid User { get; set; }
        public string ClientID { get; set; }
        public DateTime Created { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime AccessExpires { get; set; }
    }

    /// <summary>A pending sign-up, password reset or magic link.</summary>
    internal class Verification
    {
        public Guid UUID { get; set; }
        public string Kind { get; set; }
        public string Username { get; set; }
        public string Code { get; set; }
        public string Link { get; set; }
        public bool Completed { get; set; }
        public DateTime Expires { get; set; }
    }

    internal class SetupToken
    {
        public string Token { get; set; }
        public Guid UUID { get; set; }
        public Guid User { get; set; }
        public DateTime Expires { get; set; }
    }

    internal class DeviceRecord
    {
        public Guid Owner { get; set; }
        public DeviceEntity Device { get; set; }
        public int UpdateProgress { get; set; }
        public List<PowerSample> Power { get; set; } = new List<PowerSample>();
    }

    /// <summary>The load in watts from an instant until the next sample.</summary>
    internal class PowerSample
    {
        public DateTime From { get; set; }
        public double Watts { get; set; }
    }

    internal class GroupRecord
    {
        public Guid Owner { get; set; }
        public GroupInfoEntity Group { get; set; }
    }

    internal class TimerRecord
    {
        public long Seq { get; set; }
        public Guid? Device { get; set; }
        public Guid? Group { get; set; }
        public TimerEntity Timer { get; set; }
    }

    internal class BoostRecord
    {
        public Guid UUID { get; set; }
        public Guid? Device { get; set; }
        public Guid? Service { get; set; }
        public Guid? Group { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    internal class HistoryRecord
    {
        public long Seq { get; set; }
        public Guid Device { get; set; }
        public EventEntity Event { get; set; }
    }

    internal class SupportTicket
    {
        public Guid UUID { get; set; }
        public Guid User { get; set; }
        public Guid? Device { get; set; }
        public DateTime Created { get; set; }
        public string ReplyTo { get; set; }
        public SupportRequestEntity Request { get; set; }
    }
}
