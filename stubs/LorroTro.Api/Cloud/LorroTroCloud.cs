// Stand-in for the maker's cloud service: one in-process cloud per process that keeps accounts, logins, devices and their history.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using LorroTro.Api.Authentication;
using LorroTro.Api.Entities;
using LorroTro.EventFramework;
using LorroTro.EventFramework.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorroTro.Api.Cloud
{
    /// <summary>A mail the cloud sent: a verification code, a reset code, a magic link or a support receipt.</summary>
    public class CloudMail
    {
        public DateTime Sent { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Code { get; set; }
        public string Link { get; set; }
    }

    /// <summary>The in-process cloud the clients reach; its state is kept in a JSON file when <see cref="StatePath"/> is set.</summary>
    public partial class LorroTroCloud
    {
        #region Catalogue

        internal static readonly Guid Outlet = DeviceFramework.Service.Outlet;
        internal static readonly Guid Switch = DeviceFramework.Service.Switch;
        internal static readonly Guid Metering = DeviceFramework.Service.Metering;
        internal static readonly Guid Configuration = DeviceFramework.Service.Configuration;
        internal static readonly Guid PowerState = DeviceFramework.Characteristic.PowerState;
        internal static readonly Guid Wattage = DeviceFramework.Characteristic.Wattage;
        internal static readonly Guid Voltage = DeviceFramework.Characteristic.Voltage;
        internal static readonly Guid Amperes = DeviceFramework.Characteristic.Current;
        internal static readonly Guid InUse = DeviceFramework.Characteristic.InUse;
        internal static readonly Guid Beep = App.Extended.DeviceFramework.Characteristic.Beep;
        private const double MainsVoltage = 230.0;

        #endregion

        private static readonly object _currentGate = new object();
        private static LorroTroCloud _current;
        private readonly string _statePath;
        private readonly List<(Guid Owner, ResourceEvent Event)> _pending = new List<(Guid, ResourceEvent)>();

        /// <summary>Starts a cloud, loading the state file at <paramref name="statePath"/> if it exists; null keeps it in memory.</summary>
        public LorroTroCloud(string statePath = null)
        {
            _statePath = statePath;
            State = statePath != null && File.Exists(statePath)
                ? JsonConvert.DeserializeObject<CloudState>(File.ReadAllText(statePath))
                : new CloudState();
            State.Devices.ForEach(d => d.UpdateProgress = 0);
        }

        #region Settings

        /// <summary>The JSON file the process-wide cloud keeps its state in; null keeps it in memory. Set it before first use.</summary>
        public static string StatePath { get; set; }

        /// <summary>The process-wide cloud every client reaches; tests may set a fresh one.</summary>
        public static LorroTroCloud Current
        {
            get
            {
                lock (_currentGate)
                {
                    return _current ??= new LorroTroCloud(StatePath);
                }
            }
            set
            {
                lock (_currentGate)
                {
                    _current = value;
                }
            }
        }

        /// <summary>How long an access token is taken before the client must renew it with its refresh token.</summary>
        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>Time between two progress steps of a firmware update.</summary>
        public TimeSpan UpdateStepDelay { get; set; } = TimeSpan.FromMilliseconds(200);

        /// <summary>Watts drawn by each switched-on outlet or switch of a metered device.</summary>
        public double LoadWatts { get; set; } = 60;

        /// <summary>The clock (UTC) the cloud records and ages things by.</summary>
        public Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

        #endregion

        internal object Gate { get; } = new object();

        internal CloudState State { get; }

        #region Host

        /// <summary>Every mail sent so far, oldest first.</summary>
        public IReadOnlyList<CloudMail> Outbox
        {
            get { lock (Gate) return State.Outbox.ToArray(); }
        }

        /// <summary>Whether a device with <paramref name="macAddress"/> is registered in any account.</summary>
        public bool HasDevice(string macAddress)
        {
            lock (Gate) return State.Devices.Any(d => d.Device.MacAddress == NormalizeMac(macAddress));
        }

        /// <summary>Opens a mailed magic link as the user's browser would; false if the link is unknown or has expired.</summary>
        public bool OpenMagicLink(string link) => Invoke(null, false, _ =>
        {
            var verification = State.Verifications.FirstOrDefault(v => v.Link == link?.Trim() && v.Expires > UtcNow());
            if (verification == null)
            {
                return false;
            }
            verification.Completed = true;
            return true;
        });

        /// <summary>Called by a plug onboarded with <paramref name="token"/>: the plug becomes the token's device, online in the token's account. Null if the token is unknown or spent.</summary>
        public Guid? ClaimSetupToken(string token, string macAddress, string firmwareVersion, int variant = 0) => Invoke(null, false, _ =>
        {
            var setup = State.SetupTokens.FirstOrDefault(t => t.Token == token && t.Expires > UtcNow());
            if (setup == null)
            {
                return (Guid?)null;
            }
            State.SetupTokens.Remove(setup);
            var mac = NormalizeMac(macAddress);
            foreach (var old in State.Devices.Where(d => d.Device.MacAddress == mac).ToArray())
            {
                RemoveDevice(old);
            }
            var record = CreateDevice(setup.User, setup.UUID, $"LORROTRO-2-{mac.Substring(Math.Max(0, mac.Length - 4))}", mac, firmwareVersion, "LORROTRO2", variant.ToString("x8"));
            History(record, "device_created", new JObject(), "device", record.Device.UUID);
            return (Guid?)record.Device.UUID;
        });

        /// <summary>A plug connects to or drops off the cloud; false if no device has that UUID.</summary>
        public bool SetOnline(Guid deviceUuid, bool online) => Invoke(null, false, _ =>
        {
            var record = State.Devices.FirstOrDefault(d => d.Device.UUID == deviceUuid);
            if (record == null || record.Device.IsOnline == online)
            {
                return record != null;
            }
            record.Device.IsOnline = online;
            var status = new DeviceStatusEntity { NewState = online };
            Publish(record, "status", status);
            History(record, "status", status, "device", deviceUuid);
            return true;
        });

        #endregion

        #region Calls

        /// <summary>Runs <paramref name="body"/> on the state under the lock as the user of <paramref name="auth"/> (renewing an aged token), saves, then raises Reauthorized and the events it published.</summary>
        internal T Invoke<T>(ApiAuthentication auth, bool needsUser, Func<Session, T> body)
        {
            bool renewed = false;
            (Guid Owner, ResourceEvent Event)[] events = null;
            try
            {
                lock (Gate)
                {
                    try
                    {
                        var result = body(needsUser ? Authorize(auth as OAuth2Authentication, out renewed) : null);
                        Save();
                        events = _pending.ToArray();
                        return result;
                    }
                    finally
                    {
                        _pending.Clear();
                    }
                }
            }
            finally
            {
                if (renewed)
                {
                    auth.OnReauthorized();
                }
                foreach (var (owner, e) in events ?? Array.Empty<(Guid, ResourceEvent)>())
                {
                    EventClient.Deliver(this, owner, e);
                }
            }
        }

        /// <summary>As <see cref="Invoke{T}"/>, handing back a finished task.</summary>
        internal Task<T> Run<T>(ApiAuthentication auth, Func<Session, T> body, bool needsUser = true)
        {
            try
            {
                return Task.FromResult(Invoke(auth, needsUser, body));
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        private void Save()
        {
            if (_statePath == null)
            {
                return;
            }
            var temp = _statePath + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(State, Formatting.Indented));
            File.Move(temp, _statePath, true);
        }

        internal static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        internal static ApiException Error(string message) => new ApiException(message);

        internal static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        #endregion

        #region Sessions

        internal Session FindSession(string accessToken) => accessToken == null ? null : State.Sessions.FirstOrDefault(s => s.AccessToken == accessToken);

        internal Guid? SessionUser(Guid sessionUuid)
        {
            lock (Gate) return State.Sessions.FirstOrDefault(s => s.UUID == sessionUuid)?.User;
        }

        private Session Authorize(OAuth2Authentication auth, out bool renewed)
        {
            renewed = false;
            var session = FindSession(auth?.AccessToken);
            if (session != null && session.AccessExpires > UtcNow())
            {
                return session;
            }
            session = auth?.RefreshToken == null ? null : State.Sessions.FirstOrDefault(s => s.RefreshToken == auth.RefreshToken);
            if (session == null)
            {
                throw Error(auth?.AccessToken == null ? "You are not signed in." : "Your login has expired or was ended; please sign in again.");
            }
            session.AccessToken = NewToken();
            session.RefreshToken = NewToken();
            session.AccessExpires = UtcNow() + AccessTokenLifetime;
            auth.AccessToken = session.AccessToken;
            auth.RefreshToken = session.RefreshToken;
            renewed = true;
            return session;
        }

        internal Session OpenSession(Account account, string clientId)
        {
            var session = new Session
            {
                UUID = Guid.NewGuid(),
                User = account.Profile.UUID,
                ClientID = clientId,
                Created = UtcNow(),
                AccessToken = NewToken(),
                RefreshToken = NewToken(),
                AccessExpires = UtcNow() + AccessTokenLifetime
            };
            State.Sessions.Add(session);
            return session;
        }

        internal Account FindAccount(string username) => username == null ? null : State.Accounts.FirstOrDefault(a =>
            string.Equals(a.Profile.Username, username.Trim(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(a.Profile.EmailAddress, username.Trim(), StringComparison.OrdinalIgnoreCase));

        internal Account AccountOf(Session session) => State.Accounts.First(a => a.Profile.UUID == session.User);

        internal static string Hash(string password, string salt)
            => Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));

        internal static void SetPassword(Account account, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw Error("A password is required.");
            }
            account.Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            account.PasswordHash = Hash(password, account.Salt);
        }

        internal void Mail(string to, string subject, string code = null, string link = null)
            => State.Outbox.Add(new CloudMail { Sent = UtcNow(), To = to, Subject = subject, Code = code, Link = link });

        #endregion

        #region Devices

        internal DeviceRecord Device(Session session, Guid uuid)
            => State.Devices.FirstOrDefault(d => d.Device.UUID == uuid && d.Owner == session.User) ?? throw Error("This device was not found in your account.");

        internal static DeviceServiceInfoEntity Service(DeviceRecord record, Guid uuid)
            => record.Device.Services.FirstOrDefault(s => s.UUID == uuid) ?? throw Error("This service was not found on the device.");

        internal static DeviceServiceInfoEntity SwitchedService(DeviceRecord record, Guid uuid)
        {
            var service = Service(record, uuid);
            return service.TypeUUID == Outlet || service.TypeUUID == Switch ? service : throw Error("This service cannot be switched.");
        }

        internal static DeviceCharacteristicInfoEntity Characteristic(DeviceServiceInfoEntity service, Guid uuid)
            => service.Characteristics.FirstOrDefault(c => c.UUID == uuid) ?? throw Error("This characteristic was not found on the service.");

        internal static DeviceCharacteristicInfoEntity PowerOf(DeviceServiceInfoEntity service) => service.Characteristics.First(c => c.TypeUUID == PowerState);

        internal static string NormalizeMac(string mac) => (mac ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).ToUpperInvariant();

        internal static string TypeName(int typeCode) => typeCode switch
        {
            0x00 => "MINI",
            0x01 => "POWER",
            0x40 => "GLASS",
            0x80 => "HOME",
            _ => "LEGACY"
        };

        /// <summary>Creates an online device of <paramref name="type"/> with the services that type has.</summary>
        internal DeviceRecord CreateDevice(Guid owner, Guid uuid, string name, string mac, string firmware, string type, string variant)
        {
            var device = new DeviceEntity
            {
                UUID = uuid,
                Name = name,
                MacAddress = mac,
                FirmwareVersion = firmware ?? "1.0.0",
                Model = type,
                Type = type,
                Variant = variant?.Length < 8 && int.TryParse(variant, out var v) ? v.ToString("x8") : variant ?? "00000000",
                UserCount = 1,
                IsOnline = true
            };
            int switches = type == "POWER" ? 3 : type == "GLASS" ? (device.Variant == "00000001" ? 2 : device.Variant == "00000002" ? 3 : 1) : 1;
            for (int i = 1; i <= switches; i++)
            {
                AddService(device, type == "GLASS" ? Switch : Outlet, switches > 1 ? $"{(type == "GLASS" ? "Switch" : "Outlet")} {i}" : null, (PowerState, false));
            }
            if (type == "MINI" || type == "POWER" || type == "LORROTRO2")
            {
                AddService(device, Metering, null, (Wattage, 0.0), (Voltage, MainsVoltage), (Amperes, 0.0), (InUse, false));
            }
            if (type == "LORROTRO2")
            {
                AddService(device, Configuration, null, (Beep, true));
            }
            var record = new DeviceRecord { Owner = owner, Device = device, Power = { new PowerSample { From = UtcNow(), Watts = 0 } } };
            State.Devices.Add(record);
            return record;
        }

        private static void AddService(DeviceEntity device, Guid type, string caption, params (Guid Type, object Value)[] characteristics)
            => device.Services.Add(new DeviceServiceInfoEntity
            {
                UUID = Guid.NewGuid(),
                TypeUUID = type,
                Caption = caption,
                Characteristics = characteristics.Select(c => new DeviceCharacteristicInfoEntity { UUID = Guid.NewGuid(), TypeUUID = c.Type, Value = c.Value }).ToList()
            });

        /// <summary>Sets a characteristic to a bool or double value: publishes the change, logs bool changes in the history and, for power, meters the new load.</summary>
        internal void SetValue(DeviceRecord record, DeviceServiceInfoEntity service, DeviceCharacteristicInfoEntity characteristic, object value, string activator, Guid activatorUuid)
        {
            if (!record.Device.IsOnline)
            {
                throw Error($"{record.Device.Name} is offline.");
            }
            value = value is bool ? value : value is IConvertible && !(value is string) ? (object)Convert.ToDouble(value) : throw Error("A value must be true, false or a number.");
            if ((characteristic.Value is bool) != (value is bool))
            {
                throw Error("This characteristic takes another kind of value.");
            }
            if (Equals(characteristic.Value, value))
            {
                return;
            }
            characteristic.Value = value;
            var change = new DeviceCharacteristicChangeEntity { ServiceUUID = service.UUID, CharacteristicUUID = characteristic.UUID, CharacteristicType = characteristic.TypeUUID, NewValue = value };
            Publish(record, "characteristic_change", change);
            if (value is bool)
            {
                History(record, "characteristic_change", change, activator, activatorUuid);
            }
            if (characteristic.TypeUUID == PowerState)
            {
                Meter(record);
            }
        }

        /// <summary>Works out the load from the switched-on services and sets the metering values; each change of load starts a new power sample.</summary>
        private void Meter(DeviceRecord record)
        {
            var metering = record.Device.Services.FirstOrDefault(s => s.TypeUUID == Metering);
            if (metering == null)
            {
                return;
            }
            double watts = record.Device.Services.Count(s => (s.TypeUUID == Outlet || s.TypeUUID == Switch) && PowerOf(s).Value is true) * LoadWatts;
            if (record.Power.LastOrDefault()?.Watts != watts)
            {
                record.Power.Add(new PowerSample { From = UtcNow(), Watts = watts });
            }
            foreach (var (type, value) in new (Guid, object)[] { (Wattage, watts), (Amperes, Math.Round(watts / MainsVoltage, 3)), (InUse, watts > 0) })
            {
                var characteristic = metering.Characteristics.FirstOrDefault(c => c.TypeUUID == type);
                if (characteristic != null)
                {
                    SetValue(record, metering, characteristic, value, "device", record.Device.UUID);
                }
            }
        }

        /// <summary>Energy in kWh the device drew between two instants, from its power samples.</summary>
        internal double KilowattHours(DeviceRecord record, DateTime from, DateTime to)
        {
            double wattHours = 0;
            for (int i = 0; i < record.Power.Count; i++)
            {
                var start = record.Power[i].From > from ? record.Power[i].From : from;
                var end = i + 1 < record.Power.Count ? record.Power[i + 1].From : UtcNow();
                end = end < to ? end : to;
                if (end > start)
                {
                    wattHours += record.Power[i].Watts * (end - start).TotalHours;
                }
            }
            return wattHours / 1000;
        }

        /// <summary>Takes the device out of its account: tells the owner, drops it from groups and drops its timers, boosts and history.</summary>
        internal void RemoveDevice(DeviceRecord record)
        {
            var uuid = record.Device.UUID;
            Publish(record, "device_deleted", new UserDeviceDeletedEntity { UUID = uuid });
            State.Devices.Remove(record);
            State.Groups.ForEach(g => g.Group.Items.RemoveAll(i => i.DeviceUUID == uuid));
            State.Timers.RemoveAll(t => t.Device == uuid);
            State.Boosts.RemoveAll(b => b.Device == uuid);
            State.History.RemoveAll(h => h.Device == uuid);
        }

        internal string LatestFirmware(DeviceRecord record)
            => State.LatestFirmware.TryGetValue(record.Device.Type, out var latest) ? latest : record.Device.FirmwareVersion;

        /// <summary>Runs a firmware update: progress 10 to 100, then 0 with the new version; a device that goes offline fails at 0 with its old version.</summary>
        internal async Task UpdateAsync(Guid deviceUuid, string version)
        {
            for (int progress = 10; progress <= 110; progress += 10)
            {
                await Task.Delay(UpdateStepDelay).ConfigureAwait(false);
                var running = Invoke(null, false, _ =>
                {
                    var record = State.Devices.FirstOrDefault(d => d.Device.UUID == deviceUuid);
                    if (record == null)
                    {
                        return false;
                    }
                    bool done = progress > 100 || !record.Device.IsOnline;
                    if (progress > 100 && record.Device.IsOnline)
                    {
                        record.Device.FirmwareVersion = version;
                    }
                    record.UpdateProgress = done ? 0 : progress;
                    Publish(record, "upgrade_progress", new DeviceUpgradeProgressEntity { Progress = record.UpdateProgress });
                    return !done;
                });
                if (!running)
                {
                    return;
                }
            }
        }

        internal static void CheckBoost(TimeSpan duration)
        {
            if (duration <= TimeSpan.Zero)
            {
                throw Error("A boost must last longer than that.");
            }
        }

        /// <summary>Records a boost from now for <paramref name="duration"/>.</summary>
        internal bool Boost(TimeSpan duration, Guid? device, Guid? service, Guid? group)
        {
            State.Boosts.Add(new BoostRecord { UUID = Guid.NewGuid(), Device = device, Service = service, Group = group, Start = UtcNow(), End = UtcNow() + duration });
            return true;
        }

        internal void Publish(DeviceRecord record, string type, object data)
            => _pending.Add((record.Owner, new ResourceEvent { ResourceUUID = record.Device.UUID, Type = type, Timestamp = UtcNow(), Data = data }));

        internal void History(DeviceRecord record, string type, object data, string activator, Guid activatorUuid)
            => State.History.Add(new HistoryRecord
            {
                Seq = ++State.Seq,
                Device = record.Device.UUID,
                Event = new EventEntity { UUID = Guid.NewGuid(), Timestamp = UtcNow(), Type = type, Data = JObject.FromObject(data), Activator = activator, ActivatorUUID = activatorUuid }
            });

        /// <summary>A page of <paramref name="items"/>, newest (highest sequence) first, before the cursor.</summary>
        internal static ScanResult<T> Page<T>(IEnumerable<(long Seq, T Item)> items, int limit, Cursor cursor)
        {
            var page = items.Where(i => cursor == null || i.Seq < cursor.Before).OrderByDescending(i => i.Seq).Take(Math.Max(0, limit)).ToArray();
            return new ScanResult<T>
            {
                Entities = page.Select(p => Copy(p.Item)).ToArray(),
                Cursor = new Cursor { Before = page.Length > 0 ? page[page.Length - 1].Seq : cursor?.Before ?? 0 }
            };
        }

        #endregion
    }
}
