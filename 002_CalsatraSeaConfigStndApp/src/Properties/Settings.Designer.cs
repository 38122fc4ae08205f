namespace Calsatra.SeaConfig.StndApp.Properties {
    
    
    /// <summary>
    ///   The program's user settings (saved per user by the configuration system; SerializedSettings also keeps
    ///   a copy in the user data folder so they survive a new version).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StoreStatus {
            get {
                return ((string)(this["StoreStatus"]));
            }
            set {
                this["StoreStatus"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsDownloading {
            get {
                return ((bool)(this["IsDownloading"]));
            }
            set {
                this["IsDownloading"] = value;
            }
        }
        
        /// <summary>True for the stand-alone installer, false for the Microsoft Store package.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsStandAloneInstallation {
            get {
                return ((bool)(this["IsStandAloneInstallation"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CheckForUpdates {
            get {
                return ((bool)(this["CheckForUpdates"]));
            }
            set {
                this["CheckForUpdates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RecordData {
            get {
                return ((bool)(this["RecordData"]));
            }
            set {
                this["RecordData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RecordOnlineData {
            get {
                return ((bool)(this["RecordOnlineData"]));
            }
            set {
                this["RecordOnlineData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EchoSounderCalibrationData {
            get {
                return ((bool)(this["EchoSounderCalibrationData"]));
            }
            set {
                this["EchoSounderCalibrationData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public string CultureInfo {
            get {
                return ((string)(this["CultureInfo"]));
            }
            set {
                this["CultureInfo"] = value;
            }
        }
        
        /// <summary>Font of the terminal; none until the user picks one (the terminal's own default applies).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Drawing.Font TerminalFont {
            get {
                return ((global::System.Drawing.Font)(this["TerminalFont"]));
            }
            set {
                this["TerminalFont"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string SerialPort {
            get {
                return ((string)(this["SerialPort"]));
            }
            set {
                this["SerialPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9600")]
        public string BaudRate {
            get {
                return ((string)(this["BaudRate"]));
            }
            set {
                this["BaudRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastOpenedDeploymentFolder {
            get {
                return ((string)(this["LastOpenedDeploymentFolder"]));
            }
            set {
                this["LastOpenedDeploymentFolder"] = value;
            }
        }
        
        /// <summary>IP addresses connected to, oldest first (the discovery window's history).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ConnectionHistory {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ConnectionHistory"]));
            }
            set {
                this["ConnectionHistory"] = value;
            }
        }
        
        /// <summary>Commands sent in the terminal, oldest first.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection CommandHistory {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CommandHistory"]));
            }
            set {
                this["CommandHistory"] = value;
            }
        }
    }
}
