using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace LorroTro.DeviceFramework
{
    /// <summary>
    /// Describes a device manifest.
    /// </summary>
    public class DeviceManifest
    {
        /// <summary>
        /// A null manifest of no value.
        /// </summary>
        public static readonly DeviceManifest None = new DeviceManifest();

        /// <summary>
        /// Gets or sets the UUID of the device.
        /// </summary>
        public Guid UUID { get; set; }

        /// <summary>
        /// Gets or sets the manifest branch.
        /// </summary>
        public string Branch { get; set; } = "public";

        /// <summary>
        /// Gets or sets the name of the product. Note this name is used for identifying the resources of the device for firmware, software, and the like.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the version string (usually this is a SemVer) of the device.
        /// </summary>
        public string Version { get; set; } = "1.0.0";

        /// <summary>
        /// Gets or sets the changelog.
        /// </summary>
        public string Changelog { get; set; }

        /// <summary>
        /// Gets or sets the variant.
        /// </summary>
        public int Variant { get; set; }

        /// <summary>
        /// Gets or sets the type code of the device.
        /// </summary>
        public DeviceTypeCode TypeCode { get; set; }

        /// <summary>
        /// Gets the type string of this device.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public string Type => Device.TypeCodeToName(TypeCode);

        /// <summary>
        /// Gets or sets the list of capabilities of the device. These capabilities are special forms of functionality not covered by
        /// the device/service API.
        /// </summary>
        public string[] Capabilities { get; set; } = new string[0];

        /// <summary>
        /// Gets or sets a value indicating whether the device remotely supports the identify/blink command.
        /// </summary>
        public bool CanRemoteIdentify
        {
            // The capability properties are a view over the Capabilities array: getters look up
            // the name, and setters add or remove it, so they serialize only through that array.
            get { return HasCapability(DeviceCapability.RemoteIdentify); }
            set
            {
                // Adding or removing is idempotent: setting true twice leaves one entry, and
                // setting false when the entry is absent does nothing.
                if (!value)
                    RemoveCapability(DeviceCapability.RemoteIdentify);
                else
                    AddCapability(DeviceCapability.RemoteIdentify);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device remotely supports firmware upgrades.
        /// </summary>
        public bool CanRemoteUpgrade
        {
            get { return HasCapability(DeviceCapability.RemoteUpgrade); }
            set
            {
                if (!value)
                    RemoveCapability(DeviceCapability.RemoteUpgrade);
                else
                    AddCapability(DeviceCapability.RemoteUpgrade);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device remotely supports reboot operations.
        /// </summary>
        public bool CanRemoteReboot
        {
            get { return HasCapability(DeviceCapability.RemoteReboot); }
            set
            {
                if (!value)
                    RemoveCapability(DeviceCapability.RemoteReboot);
                else
                    AddCapability(DeviceCapability.RemoteReboot);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device remotely supports debug commands.
        /// </summary>
        public bool CanRemoteDebug
        {
            get { return HasCapability(DeviceCapability.RemoteDebug); }
            set
            {
                if (!value)
                    RemoveCapability(DeviceCapability.RemoteDebug);
                else
                    AddCapability(DeviceCapability.RemoteDebug);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the device remotely supports reset operations (i.e factory resets).
        /// </summary>
        public bool CanRemoteReset
        {
            get { return HasCapability(DeviceCapability.RemoteReset); }
            set
            {
                if (!value)
                    RemoveCapability(DeviceCapability.RemoteReset);
                else
                    AddCapability(DeviceCapability.RemoteReset);
            }
        }

        /// <summary>
        /// Gets or sets the list of debuggers this device supports.
        /// </summary>
        public string[] Debuggers { get; set; } = new string[0];

        /// <summary>
        /// Gets or sets the date the manifest was created.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// Loads the device manifest from XML by a <see cref="Stream"/>.
        /// </summary>
        /// <param name="stream">The stream to deserialize from.</param>
        /// <returns>The deserialized manifest.</returns>
        public static DeviceManifest FromXml(Stream stream)
        {
            // XmlSerializer needs the public parameterless constructor and public setters on this
            // type. The computed Type and the Can* properties have no independent storage.
            var xs = new XmlSerializer(typeof(DeviceManifest));
            return xs.Deserialize(stream) as DeviceManifest;
        }

        /// <summary>
        /// Loads the device manifest from an XML file.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <returns></returns>
        public static DeviceManifest FromXmlFile(string path)
        {
            // The whole file is read into memory before deserializing, so the file handle is
            // closed before parsing starts.
            using (var ms = new MemoryStream(File.ReadAllBytes(path)))
            {
                return FromXml(ms);
            }
        }

        /// <summary>
        /// Loads the device manifest from an XML file.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <returns></returns>
        public static async Task<DeviceManifest> FromXmlFileAsync(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var ms = new MemoryStream())
            {
                // The raw bytes go to the serializer, which honours a byte-order mark or the XML
                // declaration's encoding, as the synchronous loader does.
                await fs.CopyToAsync(ms);
                ms.Position = 0;
                return FromXml(ms);
            }
        }

        /// <summary>
        /// Determines whether this device supports a debugger with the specified name.
        /// </summary>
        /// <param name="name">The name of the debugger.</param>
        /// <returns>True of the debugger is supported, false otherwise.</returns>
        public bool HasDebugger(string name)
        {
            // Names are compared ignoring case under the current culture, so "GDB" and "gdb" count
            // as one debugger.
            return Debuggers.Contains(name, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Adds the specified debugger name to the supported debuggers.
        /// </summary>
        /// <param name="name">The name of the debugger to add.</param>
        public void AddDebugger(string name)
        {
            // Each change builds a new array instead of editing the existing one, so an array
            // reference taken earlier keeps its old contents.
            if (!HasDebugger(name))
                Debuggers = Debuggers.Concat(new[] {name}).ToArray();
        }

        /// <summary>
        /// Removes the specified debugger name from the supported debuggers.
        /// </summary>
        /// <param name="name">The name of the debugger to remove.</param>
        public void RemoveDebugger(string name)
        {
            // Removal drops every entry that matches while ignoring case, including duplicates
            // that arrived through XML.
            if (HasDebugger(name))
                Debuggers = Debuggers.Where(s => !s.Equals(name, StringComparison.CurrentCultureIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Determines whether this device has the specified capability.
        /// </summary>
        /// <param name="name">The name of the capability.</param>
        /// <returns>True of the capability exists, false otherwise.</returns>
        public bool HasCapability(string name)
        {
            return Capabilities.Contains(name, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Adds the specified capability to the device.
        /// </summary>
        /// <param name="name">The name of the capability to add.</param>
        public void AddCapability(string name)
        {
            // The capability name keeps the casing it was first added with; later adds that differ
            // only in case are ignored.
            if (!HasCapability(name))
                Capabilities = Capabilities.Concat(new[] {name}).ToArray();
        }

        /// <summary>
        /// Removes the specified capability from the device.
        /// </summary>
        /// <param name="name">The name of the capability to remove.</param>
        public void RemoveCapability(string name)
        {
            if (HasCapability(name))
                Capabilities = Capabilities.Where(s => !s.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                                           .ToArray();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // For example, a Power manifest with variant 2, version "1.0.0" and branch "public"
            // gives "Power-2-1.0.0-public".
            return $"{TypeCode}-{Variant}-{Version}-{Branch}";
        }
    }
}
