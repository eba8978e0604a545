// Stand-in for the maker's cloud client package: the private API client and its account, user, device, group and support calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.Api.Authentication;
using LorroTro.Api.Cloud;
using LorroTro.Api.Entities;
using LorroTro.Api.Private.Entities;
using LorroTro.Api.Private.Interfaces;
using LorroTro.Api.Schema;
using LorroTro.EventFramework.Entities;
using static LorroTro.Api.Cloud.LorroTroCloud;

namespace LorroTro.Api.Private.Interfaces
{
    /// <summary>The private API client.</summary>
    public interface IPrivateApiClient
    {
        /// <summary>Answers "pong" when the cloud is reachable.</summary>
        Task<string> PingAsync();
    }
}

namespace LorroTro.Api.Private
{
    /// <summary>Client of the cloud's private API; calls go to the process-wide <see cref="LorroTroCloud"/>.</summary>
    public class PrivateApiClient : IPrivateApiClient
    {
        /// <summary>Creates a client for the app's key and secret.</summary>
        public PrivateApiClient(string apiKey, string apiSecret)
        {
            Account = new AccountClient();
            Users = new UsersClient(this);
            Devices = new DevicesClient(this);
            Groups = new GroupsClient(this);
            Support = new SupportClient(this);
        }

        /// <summary>The signed-in user's credentials; null when signed out.</summary>
        public ApiAuthentication Authentication { get; set; }

        public AccountClient Account { get; }
        public UsersClient Users { get; }
        public DevicesClient Devices { get; }
        public GroupsClient Groups { get; }
        public SupportClient Support { get; }

        /// <inheritdoc/>
        public Task<string> PingAsync() => Task.FromResult("pong");

        /// <summary>Runs a call as the signed-in user.</summary>
        internal Task<T> Call<T>(Func<LorroTroCloud, Session, T> body)
        {
            var cloud = Current;
            return cloud.Run(Authentication, s => body(cloud, s));
        }
    }

    /// <summary>Sign-up, sign-in and password reset; these calls need no user token.</summary>
    public class AccountClient
    {
        private static Task<T> Open<T>(Func<LorroTroCloud, T> body)
        {
            var cloud = Current;
            return cloud.Run(null, _ => body(cloud), false);
        }

        private static VerificationResponseEntity Start(LorroTroCloud c, string kind, string mailTo, string username, string subject, bool link)
        {
            var verification = new Verification
            {
                UUID = Guid.NewGuid(),
                Kind = kind,
                Username = username.Trim(),
                Code = link ? null : RandomNumberGenerator.GetInt32(1000000).ToString("D6"),
                Link = link ? $"https://cloud.lorrotro.invalid/magic-link/{NewToken()}" : null,
                Expires = c.UtcNow().AddHours(1)
            };
            c.State.Verifications.Add(verification);
            c.Mail(mailTo.Trim(), subject, verification.Code, verification.Link);
            return new VerificationResponseEntity { VerificationUUID = verification.UUID };
        }

        private static Verification Find(LorroTroCloud c, string kind, Guid uuid, string username, string code = null)
        {
            var verification = c.State.Verifications.FirstOrDefault(v => v.UUID == uuid && v.Kind == kind && v.Expires > c.UtcNow()
                && string.Equals(v.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? throw Error("This verification was not found or has expired.");
            return kind == "link" || verification.Code == code?.Trim() ? verification : throw Error("The verification code is incorrect.");
        }

        private static Account Known(LorroTroCloud c, string username) => c.FindAccount(username) ?? throw Error("No account was found with this username.");

        private static AccessTokenResponseEntity SignIn(LorroTroCloud c, Verification verification, Account account, string clientId)
        {
            c.State.Verifications.Remove(verification);
            var session = c.OpenSession(account, clientId);
            return new AccessTokenResponseEntity { AccessToken = session.AccessToken, RefreshToken = session.RefreshToken };
        }

        /// <summary>Mails a six-digit code to a new e-mail address.</summary>
        public Task<VerificationResponseEntity> StartRegistrationAsync(StartRegistrationInputEntity input, CancellationToken cancellationToken = default) => Open(c =>
        {
            if (string.IsNullOrWhiteSpace(input.EmailAddress) || !input.EmailAddress.Contains('@'))
            {
                throw Error("Enter a valid e-mail address.");
            }
            return c.FindAccount(input.EmailAddress) == null ? Start(c, "registration", input.EmailAddress, input.EmailAddress, "Your LorroTro verification code", false) : throw Error("An account with this e-mail address already exists.");
        });

        /// <summary>Creates the account once the code matches, and signs it in.</summary>
        public Task<AccessTokenResponseEntity> CompleteRegistrationAsync(CompleteRegistrationInputEntity input) => Open(c =>
        {
            var verification = Find(c, "registration", input.VerificationUUID, input.EmailAddress, input.Code);
            if (c.FindAccount(verification.Username) != null)
            {
                throw Error("An account with this e-mail address already exists.");
            }
            var account = new Account { Profile = new UserInfoEntity { UUID = Guid.NewGuid(), Username = verification.Username, EmailAddress = verification.Username, GivenName = string.Empty, FamilyName = string.Empty, PhoneNumber = string.Empty } };
            SetPassword(account, input.Password);
            c.State.Accounts.Add(account);
            return SignIn(c, verification, account, input.ClientID);
        });

        /// <summary>Signs in with username (or e-mail) and password.</summary>
        public Task<OAuth2Authentication> LoginWithPasswordAsync(string clientId, string clientSecret, string username, string password) => Open(c =>
        {
            var account = c.FindAccount(username);
            if (account == null || Hash(password, account.Salt) != account.PasswordHash)
            {
                throw Error("The username or password is incorrect.");
            }
            var session = c.OpenSession(account, clientId);
            return new OAuth2Authentication(clientId, clientSecret, session.AccessToken, session.RefreshToken);
        });

        /// <summary>Mails a sign-in link to the user.</summary>
        public Task<VerificationResponseEntity> StartMagicLinkAsync(StartMagicLinkInputEntity input, CancellationToken cancellationToken = default)
            => Open(c => Start(c, "link", Known(c, input.Username).Profile.EmailAddress, input.Username, "Your LorroTro sign-in link", true));

        /// <summary>Whether the mailed link was opened.</summary>
        public Task<IsCompleteResponseEntity> CheckMagicLinkAsync(CheckExchangeMagicLinkInputEntity input, CancellationToken cancellationToken = default)
            => Open(c => new IsCompleteResponseEntity { IsComplete = Find(c, "link", input.VerificationUUID, input.Username).Completed });

        /// <summary>Signs in once the mailed link was opened; the link is then spent.</summary>
        public Task<AccessTokenResponseEntity> ExchangeMagicLinkAsync(CheckExchangeMagicLinkInputEntity input) => Open(c =>
        {
            var verification = Find(c, "link", input.VerificationUUID, input.Username);
            return verification.Completed ? SignIn(c, verification, Known(c, input.Username), input.ClientID) : throw Error("The sign-in link has not been opened yet.");
        });

        /// <summary>Mails a six-digit reset code to the user.</summary>
        public Task<VerificationResponseEntity> StartForgotPasswordAsync(StartForgotPasswordInputEntity input, CancellationToken cancellationToken = default)
            => Open(c => Start(c, "reset", Known(c, input.Username).Profile.EmailAddress, input.Username, "Your LorroTro password reset code", false));

        /// <summary>Sets the new password once the code matches, and signs in.</summary>
        public Task<AccessTokenResponseEntity> CompleteForgotPasswordAsync(CompleteForgotPasswordInputEntity input) => Open(c =>
        {
            var verification = Find(c, "reset", input.VerificationUUID, input.Username, input.Code);
            var account = Known(c, input.Username);
            SetPassword(account, input.NewPassword);
            return SignIn(c, verification, account, input.ClientID);
        });
    }

    /// <summary>The signed-in user's profile, password and logins.</summary>
    public class UsersClient
    {
        private readonly PrivateApiClient _client;

        internal UsersClient(PrivateApiClient client) => _client = client;

        /// <summary>The user's profile.</summary>
        public Task<UserInfoEntity> GetCurrentUserAsync() => _client.Call((c, s) => Copy(c.AccountOf(s).Profile));

        /// <summary>Changes the given profile fields.</summary>
        public Task<UserInfoEntity> EditCurrentUserAsync(UserEditEntity edit) => _client.Call((c, s) =>
        {
            var profile = c.AccountOf(s).Profile;
            profile.GivenName = edit.GivenName?.Trim() ?? profile.GivenName;
            profile.FamilyName = edit.FamilyName?.Trim() ?? profile.FamilyName;
            profile.PhoneNumber = edit.PhoneNumber?.Trim() ?? profile.PhoneNumber;
            return Copy(profile);
        });

        /// <summary>Changes the password after checking the current one.</summary>
        public Task ChangePasswordAsync(string currentPassword, string newPassword) => _client.Call((c, s) =>
        {
            var account = c.AccountOf(s);
            if (Hash(currentPassword, account.Salt) != account.PasswordHash)
            {
                throw Error("The current password is incorrect.");
            }
            SetPassword(account, newPassword);
            return true;
        });

        /// <summary>The user's active logins.</summary>
        public Task<OAuthAccessEntity[]> GetActiveLoginsAsync() => _client.Call((c, s) => c.State.Sessions.Where(x => x.User == s.User)
            .Select(x => new OAuthAccessEntity { UUID = x.UUID, OAuthApplicationName = $"{x.ClientID} (since {x.Created:yyyy-MM-dd HH:mm} UTC)" }).ToArray());

        /// <summary>Ends one of the user's logins; its tokens stop working.</summary>
        public Task ExpireActiveLoginAsync(Guid loginUuid)
            => _client.Call((c, s) => c.State.Sessions.RemoveAll(x => x.UUID == loginUuid && x.User == s.User) > 0 ? true : throw Error("This login was not found."));
    }

    /// <summary>The user's devices, their timers, history, energy and firmware.</summary>
    public class DevicesClient
    {
        private readonly PrivateApiClient _client;

        internal DevicesClient(PrivateApiClient client) => _client = client;

        /// <summary>All of the user's devices.</summary>
        public Task<DeviceEntity[]> ListDevicesAsync() => _client.Call((c, s) => c.State.Devices.Where(d => d.Owner == s.User).Select(d => Copy(d.Device)).ToArray());

        /// <summary>One of the user's devices.</summary>
        public Task<DeviceEntity> GetDeviceAsync(Guid deviceUuid) => _client.Call((c, s) => Copy(c.Device(s, deviceUuid).Device));

        /// <summary>Switches an outlet or switch; returns the state it took.</summary>
        public Task<ControlResultEntity> ControlDeviceServiceAsync(Guid deviceUuid, Guid serviceUuid, bool state) => _client.Call((c, s) =>
        {
            var record = c.Device(s, deviceUuid);
            var service = SwitchedService(record, serviceUuid);
            c.SetValue(record, service, PowerOf(service), state, "oauth2app", s.UUID);
            return new ControlResultEntity { State = (bool)PowerOf(service).Value };
        });

        /// <summary>Sets a characteristic to a bool or number.</summary>
        public Task<DeviceCharacteristicInfoEntity> EditDeviceServiceCharacteristicAsync(Guid deviceUuid, Guid serviceUuid, Guid characteristicUuid, DeviceServiceCharacteristicEditEntity edit) => _client.Call((c, s) =>
        {
            var record = c.Device(s, deviceUuid);
            var service = Service(record, serviceUuid);
            var characteristic = Characteristic(service, characteristicUuid);
            c.SetValue(record, service, characteristic, edit.Value, "oauth2app", s.UUID);
            return Copy(characteristic);
        });

        /// <summary>Renames a device.</summary>
        public Task<DeviceEntity> EditDeviceAsync(Guid deviceUuid, DeviceEditEntity edit) => _client.Call((c, s) =>
        {
            var device = c.Device(s, deviceUuid).Device;
            device.Name = string.IsNullOrWhiteSpace(edit.Name) ? throw Error("A device needs a name.") : edit.Name.Trim();
            return Copy(device);
        });

        /// <summary>Renames a service.</summary>
        public Task<DeviceServiceInfoEntity> EditDeviceServiceAsync(Guid deviceUuid, Guid serviceUuid, DeviceServiceEditEntity edit) => _client.Call((c, s) =>
        {
            var service = Service(c.Device(s, deviceUuid), serviceUuid);
            service.Caption = edit.Caption?.Trim();
            return Copy(service);
        });

        /// <summary>Takes a device out of the account.</summary>
        public Task DeleteDeviceAsync(Guid deviceUuid) => _client.Call((c, s) =>
        {
            c.RemoveDevice(c.Device(s, deviceUuid));
            return true;
        });

        /// <summary>A token a new plug claims when onboarded; UUID is the device it becomes.</summary>
        public Task<DeviceSetupTokenEntity> AddDeviceSetupTokenAsync() => _client.Call((c, s) =>
        {
            var token = new SetupToken { Token = NewToken(), UUID = Guid.NewGuid(), User = s.User, Expires = c.UtcNow().AddHours(1) };
            c.State.SetupTokens.Add(token);
            return new DeviceSetupTokenEntity { Token = token.Token, UUID = token.UUID };
        });

        /// <summary>Adds a plug by its MAC address; adding the user's own plug again returns it.</summary>
        public Task<DeviceEntity> AddDeviceAsync(DeviceAddEntity add) => _client.Call((c, s) =>
        {
            var mac = NormalizeMac(add.MacAddress);
            if (mac.Length != 12)
            {
                throw Error("The MAC address is not valid.");
            }
            var existing = c.State.Devices.FirstOrDefault(d => d.Device.MacAddress == mac);
            if (existing != null)
            {
                return existing.Owner == s.User ? Copy(existing.Device) : throw Error("This device belongs to another account.");
            }
            var record = c.CreateDevice(s.User, Guid.NewGuid(), add.Name, mac, add.FirmwareVersion, TypeName(add.TypeCode), add.Variant);
            c.History(record, "device_created", new object(), "oauth2app", s.UUID);
            return Copy(record.Device);
        });

        /// <summary>Starts updating a device to the latest firmware; progress comes as events.</summary>
        public Task DoLatestUpdateAsync(Guid deviceUuid) => _client.Call((c, s) =>
        {
            var record = c.Device(s, deviceUuid);
            var latest = c.LatestFirmware(record);
            if (Compare(record.Device.FirmwareVersion, latest) >= 0 || record.UpdateProgress > 0 || !record.Device.IsOnline)
            {
                throw Error(record.UpdateProgress > 0 ? "An update is already running on this device." : record.Device.IsOnline ? "This device already runs the latest firmware." : $"{record.Device.Name} is offline.");
            }
            record.UpdateProgress = 1;
            c.Publish(record, "upgrade_progress", new DeviceUpgradeProgressEntity { Progress = 1 });
            Task.Run(() => c.UpdateAsync(deviceUuid, latest));
            return true;
        });

        internal Task<DeviceUpdateEntity> CheckLatestAsync(Guid deviceUuid) => _client.Call((c, s) =>
        {
            var record = c.Device(s, deviceUuid);
            var latest = c.LatestFirmware(record);
            return new DeviceUpdateEntity { IsLatest = Compare(record.Device.FirmwareVersion, latest) >= 0, NewVersion = latest };
        });

        /// <summary>Files a support request about a device.</summary>
        public Task ReportIssueAsync(Guid deviceUuid, SupportRequestEntity request) => _client.Call((c, s) => SupportClient.File(c, s, c.Device(s, deviceUuid), request));

        /// <summary>A page of the device's history, newest first.</summary>
        public Task<ScanResult<EventEntity>> ScanDeviceEventsAsync(Guid deviceUuid, int limit, Cursor cursor = default)
            => _client.Call((c, s) =>
            {
                var uuid = c.Device(s, deviceUuid).Device.UUID;
                return Page(c.State.History.Where(h => h.Device == uuid).Select(h => (h.Seq, h.Event)), limit, cursor);
            });

        /// <summary>Energy drawn through a metering service per hour or day; buckets start at <paramref name="fromUtc"/> and the last starts at or before <paramref name="toUtc"/>.</summary>
        public Task<HistoricalEnergyConsumptionEntity[]> GetDeviceServiceEnergyHistoricalConsumptionAsync(Guid deviceUuid, Guid serviceUuid, DateTime fromUtc, DateTime toUtc, HistoricalGrouping grouping) => _client.Call((c, s) =>
        {
            var record = c.Device(s, deviceUuid);
            if (Service(record, serviceUuid).TypeUUID != Metering)
            {
                throw Error("This service does not meter energy.");
            }
            var buckets = new List<HistoricalEnergyConsumptionEntity>();
            for (var start = fromUtc.ToUniversalTime(); start <= toUtc.ToUniversalTime(); start = grouping == HistoricalGrouping.Hourly ? start.AddHours(1) : start.AddDays(1))
            {
                var end = grouping == HistoricalGrouping.Hourly ? start.AddHours(1) : start.AddDays(1);
                buckets.Add(new HistoricalEnergyConsumptionEntity { Timestamp = start, KilowattHours = c.KilowattHours(record, start, end) });
            }
            return buckets.ToArray();
        });

        /// <summary>A page of the device's timers, newest first.</summary>
        public Task<ScanResult<TimerEntity>> ScanDeviceTimersAsync(Guid deviceUuid, int limit, Cursor cursor = default)
            => _client.Call((c, s) =>
            {
                var uuid = c.Device(s, deviceUuid).Device.UUID;
                return Page(c.State.Timers.Where(t => t.Device == uuid).Select(t => (t.Seq, t.Timer)), limit, cursor);
            });

        /// <summary>Adds a timer switching one service of the device.</summary>
        public Task<TimerEntity> AddDeviceTimerAsync(Guid deviceUuid, DeviceTimerAddEntity add) => _client.Call((c, s) =>
        {
            var timer = new TimerEntity { UUID = Guid.NewGuid() };
            SetTarget(timer, c.Device(s, deviceUuid), add.ServiceUUID, add.Characteristic);
            c.State.Timers.Add(new TimerRecord { Seq = ++c.State.Seq, Device = deviceUuid, Timer = timer });
            return Copy(SetTimer(timer, add.Action, add.DateTime, add.Repeats));
        });

        /// <summary>Changes the given fields of a device timer.</summary>
        public Task<TimerEntity> EditDeviceTimerAsync(Guid deviceUuid, Guid timerUuid, DeviceTimerEditEntity edit) => _client.Call((c, s) =>
        {
            var record = c.Device(s, deviceUuid);
            var timer = FindTimer(c, t => t.Device == deviceUuid, timerUuid);
            SetTarget(timer, record, edit.ServiceUUID ?? timer.Items[0].ServiceUUID, edit.CharacteristicUUID ?? (edit.ServiceUUID == null ? timer.Items[0].CharacteristicUUID : (Guid?)null));
            return Copy(SetTimer(timer, edit.Action, edit.DateTime, edit.Repeats));
        });

        /// <summary>Deletes a device timer.</summary>
        public Task DeleteDeviceTimerAsync(Guid deviceUuid, Guid timerUuid)
            => _client.Call((c, s) =>
            {
                var uuid = c.Device(s, deviceUuid).Device.UUID;
                var timer = FindTimer(c, t => t.Device == uuid, timerUuid);
                return c.State.Timers.RemoveAll(t => t.Timer == timer);
            });

        /// <summary>Switches a service on now and records the boost until it ends.</summary>
        public Task BoostDeviceServiceAsync(Guid deviceUuid, Guid serviceUuid, TimeSpan duration) => _client.Call((c, s) =>
        {
            var record = c.Device(s, deviceUuid);
            var service = SwitchedService(record, serviceUuid);
            CheckBoost(duration);
            c.SetValue(record, service, PowerOf(service), true, "system", s.UUID);
            return c.Boost(duration, deviceUuid, serviceUuid, null);
        });

        private static void SetTarget(TimerEntity timer, DeviceRecord record, Guid serviceUuid, Guid? characteristicUuid)
        {
            var service = SwitchedService(record, serviceUuid);
            var characteristic = characteristicUuid is Guid uuid ? Characteristic(service, uuid) : PowerOf(service);
            timer.Items = new List<TimerItemEntity> { new TimerItemEntity { DeviceUUID = record.Device.UUID, ServiceUUID = service.UUID, CharacteristicUUID = characteristic.UUID } };
        }

        internal static TimerEntity FindTimer(LorroTroCloud c, Func<TimerRecord, bool> owned, Guid timerUuid)
            => c.State.Timers.FirstOrDefault(t => t.Timer.UUID == timerUuid && owned(t))?.Timer ?? throw Error("This timer was not found.");

        internal static TimerEntity SetTimer(TimerEntity timer, bool? action, DateTime? dateTime, TimerRepetition? repeats)
        {
            timer.Action = action ?? timer.Action;
            timer.DateTime = dateTime?.Kind == DateTimeKind.Local ? dateTime.Value.ToUniversalTime() : dateTime ?? timer.DateTime;
            timer.Repeats = repeats ?? timer.Repeats;
            return timer;
        }

        private static int Compare(string version, string latest)
            => Version.TryParse(version, out var a) && Version.TryParse(latest, out var b) ? a.CompareTo(b) : string.CompareOrdinal(version, latest);
    }

    /// <summary>The user's groups of switched services, their timers and boosts.</summary>
    public class GroupsClient
    {
        private readonly PrivateApiClient _client;

        internal GroupsClient(PrivateApiClient client) => _client = client;

        private static GroupInfoEntity Group(LorroTroCloud c, Session s, Guid uuid)
            => c.State.Groups.FirstOrDefault(g => g.Group.UUID == uuid && g.Owner == s.User)?.Group ?? throw Error("This group was not found in your account.");

        private static GroupItemInfoEntity Item(LorroTroCloud c, Session s, GroupAddItemEntity add)
        {
            var record = c.Device(s, add.DeviceUUID);
            var characteristic = Characteristic(SwitchedService(record, add.ServiceUUID), add.CharacteristicUUID);
            return new GroupItemInfoEntity { UUID = Guid.NewGuid(), DeviceUUID = add.DeviceUUID, ServiceUUID = add.ServiceUUID, CharacteristicUUID = characteristic.UUID };
        }

        private static TimerEntity WithItems(TimerEntity timer, GroupInfoEntity group)
        {
            timer = Copy(timer);
            timer.Items = group.Items.Select(i => new TimerItemEntity { DeviceUUID = i.DeviceUUID, ServiceUUID = i.ServiceUUID, CharacteristicUUID = i.CharacteristicUUID }).ToList();
            return timer;
        }

        /// <summary>All of the user's groups.</summary>
        public Task<GroupInfoEntity[]> ListGroupsAsync() => _client.Call((c, s) => c.State.Groups.Where(g => g.Owner == s.User).Select(g => Copy(g.Group)).ToArray());

        /// <summary>One of the user's groups.</summary>
        public Task<GroupInfoEntity> GetGroupAsync(Guid groupUuid) => _client.Call((c, s) => Copy(Group(c, s, groupUuid)));

        /// <summary>Creates a group of the given services.</summary>
        public Task<GroupInfoEntity> AddGroupAsync(GroupAddEntity add) => _client.Call((c, s) =>
        {
            var group = new GroupInfoEntity
            {
                UUID = Guid.NewGuid(),
                Name = string.IsNullOrWhiteSpace(add.Name) ? throw Error("A group needs a name.") : add.Name.Trim(),
                Items = (add.Items ?? Array.Empty<GroupAddItemEntity>()).Select(i => Item(c, s, i)).ToList()
            };
            c.State.Groups.Add(new GroupRecord { Owner = s.User, Group = group });
            return Copy(group);
        });

        /// <summary>Renames a group.</summary>
        public Task<GroupInfoEntity> EditGroupAsync(Guid groupUuid, GroupEditEntity edit) => _client.Call((c, s) =>
        {
            var group = Group(c, s, groupUuid);
            group.Name = string.IsNullOrWhiteSpace(edit.Name) ? throw Error("A group needs a name.") : edit.Name.Trim();
            return Copy(group);
        });

        /// <summary>Deletes a group with its timers.</summary>
        public Task DeleteGroupAsync(Guid groupUuid) => _client.Call((c, s) =>
        {
            var group = Group(c, s, groupUuid);
            c.State.Groups.RemoveAll(g => g.Group == group);
            c.State.Timers.RemoveAll(t => t.Group == groupUuid);
            return c.State.Boosts.RemoveAll(b => b.Group == groupUuid);
        });

        /// <summary>Adds a service to a group.</summary>
        public Task<GroupItemInfoEntity> AddGroupItemAsync(Guid groupUuid, GroupAddItemEntity add) => _client.Call((c, s) =>
        {
            var group = Group(c, s, groupUuid);
            var item = group.Items.FirstOrDefault(i => i.DeviceUUID == add.DeviceUUID && i.ServiceUUID == add.ServiceUUID && i.CharacteristicUUID == add.CharacteristicUUID) ?? Item(c, s, add);
            if (!group.Items.Contains(item))
            {
                group.Items.Add(item);
            }
            return Copy(item);
        });

        /// <summary>Removes a member from a group.</summary>
        public Task DeleteGroupItemAsync(Guid groupUuid, Guid itemUuid)
            => _client.Call((c, s) => Group(c, s, groupUuid).Items.RemoveAll(i => i.UUID == itemUuid) > 0 ? true : throw Error("This member was not found in the group."));

        /// <summary>Switches every online member of a group.</summary>
        public Task<ControlResultEntity> ControlGroupAsync(Guid groupUuid, bool state) => _client.Call((c, s) =>
        {
            Switch(c, s, Group(c, s, groupUuid), state, "oauth2app");
            return new ControlResultEntity { State = state };
        });

        /// <summary>A page of the group's timers, newest first.</summary>
        public Task<ScanResult<TimerEntity>> ScanGroupTimersAsync(Guid groupUuid, int limit, Cursor cursor = default) => _client.Call((c, s) =>
        {
            var group = Group(c, s, groupUuid);
            return Page(c.State.Timers.Where(t => t.Group == groupUuid).Select(t => (t.Seq, WithItems(t.Timer, group))), limit, cursor);
        });

        /// <summary>Adds a timer switching every member of the group.</summary>
        public Task<TimerEntity> AddGroupTimerAsync(Guid groupUuid, GroupTimerAddEntity add) => _client.Call((c, s) =>
        {
            var group = Group(c, s, groupUuid);
            var timer = DevicesClient.SetTimer(new TimerEntity { UUID = Guid.NewGuid() }, add.Action, add.DateTime, add.Repeats);
            c.State.Timers.Add(new TimerRecord { Seq = ++c.State.Seq, Group = groupUuid, Timer = timer });
            return WithItems(timer, group);
        });

        /// <summary>Changes the given fields of a group timer.</summary>
        public Task<TimerEntity> EditGroupTimerAsync(Guid groupUuid, Guid timerUuid, GroupTimerEditEntity edit) => _client.Call((c, s) =>
        {
            var group = Group(c, s, groupUuid);
            var timer = DevicesClient.FindTimer(c, t => t.Group == groupUuid, timerUuid);
            return WithItems(DevicesClient.SetTimer(timer, edit.Action, edit.DateTime, edit.Repeats), group);
        });

        /// <summary>Deletes a group timer.</summary>
        public Task DeleteGroupTimerAsync(Guid groupUuid, Guid timerUuid) => _client.Call((c, s) =>
        {
            Group(c, s, groupUuid);
            return c.State.Timers.RemoveAll(t => t.Group == groupUuid && t.Timer.UUID == timerUuid) > 0 ? true : throw Error("This timer was not found.");
        });

        /// <summary>Switches every online member on now and records the boost until it ends.</summary>
        public Task BoostGroupAsync(Guid groupUuid, TimeSpan duration) => _client.Call((c, s) =>
        {
            var group = Group(c, s, groupUuid);
            CheckBoost(duration);
            Switch(c, s, group, true, "system");
            return c.Boost(duration, null, null, groupUuid);
        });

        private static void Switch(LorroTroCloud c, Session s, GroupInfoEntity group, bool state, string activator)
        {
            foreach (var item in group.Items)
            {
                var record = c.Device(s, item.DeviceUUID);
                var service = Service(record, item.ServiceUUID);
                if (record.Device.IsOnline)
                {
                    c.SetValue(record, service, Characteristic(service, item.CharacteristicUUID), state, activator, s.UUID);
                }
            }
        }
    }

    /// <summary>Support articles and requests.</summary>
    public class SupportClient
    {
        private static readonly (string Title, string Article)[] AppTopics =
        {
            ("Getting started", "getting-started"), ("Account and sign-in", "account"), ("Wi-Fi and setup", "wifi-setup"),
            ("Timers and boosts", "timers"), ("Energy monitoring", "energy"), ("Ideas and feedback", null)
        };

        private readonly PrivateApiClient _client;

        internal SupportClient(PrivateApiClient client) => _client = client;

        private static SupportOptionsEntity Options(IEnumerable<(string Title, string Article)> topics) => new SupportOptionsEntity
        {
            Categories = topics.Select(t => new SupportContentCategoryEntity { Title = t.Title, Link = t.Article == null ? null : $"https://support.lorrotro.invalid/articles/{t.Article}" }).ToArray()
        };

        /// <summary>Categories of requests about the app.</summary>
        public Task<SupportOptionsEntity> GetCategoriesAsync() => _client.Call((c, s) => Options(AppTopics));

        /// <summary>Categories of requests about one device, with its own setup article.</summary>
        public Task<SupportOptionsEntity> GetCategoriesForDeviceAsync(Guid deviceUuid) => _client.Call((c, s) =>
        {
            var device = c.Device(s, deviceUuid).Device;
            return Options(new[] { ("Setting up your device", $"setup-{device.Type.ToLowerInvariant()}"), ("Firmware updates", "firmware") }
                .Concat(AppTopics.Where(t => t.Article != "account" && (t.Article != "energy" || device.Services.Any(x => x.TypeUUID == Metering)))));
        });

        /// <summary>Files a support request about the app.</summary>
        public Task SubmitAsync(SupportRequestEntity request) => _client.Call((c, s) => File(c, s, null, request));

        internal static bool File(LorroTroCloud c, Session s, DeviceRecord device, SupportRequestEntity request)
        {
            if (string.IsNullOrWhiteSpace(request.Comments))
            {
                throw Error("Please describe your question or problem.");
            }
            var replyTo = string.IsNullOrWhiteSpace(request.Email) ? c.AccountOf(s).Profile.EmailAddress : request.Email.Trim();
            c.State.Tickets.Add(new SupportTicket { UUID = Guid.NewGuid(), User = s.User, Device = device?.Device.UUID, Created = c.UtcNow(), ReplyTo = replyTo, Request = Copy(request) });
            c.Mail(replyTo, $"We have received your {request.RequestType} about {request.Category}");
            return true;
        }
    }
}

namespace LorroTro.Api.Extensions
{
    /// <summary>Device calls offered as extensions.</summary>
    public static class DeviceExtensions
    {
        /// <summary>Whether the device runs the latest firmware for its type, and which version that is.</summary>
        public static Task<DeviceUpdateEntity> CheckLatestFirmwwareAsync(this Private.DevicesClient devices, Guid deviceUuid) => devices.CheckLatestAsync(deviceUuid);
    }
}
