using System.Configuration;

namespace quateVia.Properties
{
    /// <summary>
    /// The user's connection settings, read when the form is built and saved when it closes. The
    /// RIS servers default to this machine.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string RISServer { get => (string)this[nameof(RISServer)]; set => this[nameof(RISServer)] = value; }

        [UserScopedSetting, DefaultSettingValue("23232")]
        public string RISPort { get => (string)this[nameof(RISPort)]; set => this[nameof(RISPort)] = value; }

        [UserScopedSetting, DefaultSettingValue("admin")]
        public string RISUser { get => (string)this[nameof(RISUser)]; set => this[nameof(RISUser)] = value; }

        /// <summary>Kept encrypted by SimpleAES (base64); empty until a password is saved.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string RISPassword { get => (string)this[nameof(RISPassword)]; set => this[nameof(RISPassword)] = value; }

        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string RISServer2 { get => (string)this[nameof(RISServer2)]; set => this[nameof(RISServer2)] = value; }

        [UserScopedSetting, DefaultSettingValue("23232")]
        public string RISPort2 { get => (string)this[nameof(RISPort2)]; set => this[nameof(RISPort2)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoSelect { get => (bool)this[nameof(AutoSelect)]; set => this[nameof(AutoSelect)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoSubscribe { get => (bool)this[nameof(AutoSubscribe)]; set => this[nameof(AutoSubscribe)] = value; }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int ConnectTimeoutSeconds { get => (int)this[nameof(ConnectTimeoutSeconds)]; set => this[nameof(ConnectTimeoutSeconds)] = value; }
    }
}
