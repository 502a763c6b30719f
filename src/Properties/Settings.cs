/*
 * Typed, user-scoped application settings: each property reads and writes one named entry through
 * the settings indexer, which holds the value as object, so every getter casts it back to the
 * property's type. A property with no stored value returns its DefaultSettingValue, converted to
 * the property type. User-scoped values can be assigned at run time; they are kept only after
 * Settings.Default.Save().
 */
namespace ZaltaLio.Properties {
    
    
    // The settings the program reads besides Mac and gop; user-scoped, as all are written at run time.
    internal sealed partial class Settings {
        
        /// <summary>
        /// conString reads this on every use as the MySQL server host.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("localhost")]
        public string ServerAddress {
            get {
                // Returns the stored string; the cast is to string, so an absent entry would give
                // null.
                return ((string)(this["ServerAddress"]));
            }
            set {
                this["ServerAddress"] = value;
            }
        }
        
        /// <summary>
        /// conString casts this to uint for the builder; the default is the standard MySQL port.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3306")]
        public int Port {
            get {
                // An unboxing cast, so the stored value must be an int.
                return ((int)(this["Port"]));
            }
            set {
                this["Port"] = value;
            }
        }
        
        /// <summary>
        /// The MySQL user name conString connects with.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("root")]
        public string dbUsrName {
            get {
                return ((string)(this["dbUsrName"]));
            }
            set {
                this["dbUsrName"] = value;
            }
        }
        
        /// <summary>
        /// The MySQL password conString connects with.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string dbPasswd {
            get {
                return ((string)(this["dbPasswd"]));
            }
            set {
                this["dbPasswd"] = value;
            }
        }
        
        /// <summary>
        /// Names the schema for conString and starts each backup file name, as in
        /// zaltalio_yyyyMMdd_HHmmss.sql.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("zaltalio")]
        public string DBName {
            get {
                return ((string)(this["DBName"]));
            }
            set {
                this["DBName"] = value;
            }
        }
        
        /// <summary>
        /// The folder BackupDatabase writes into; when blank or whitespace no backup is made.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string backupPath {
            get {
                return ((string)(this["backupPath"]));
            }
            set {
                this["backupPath"] = value;
            }
        }
        
        /// <summary>
        /// Default is 20 rows.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int RowCount {
            get {
                return ((int)(this["RowCount"]));
            }
            set {
                this["RowCount"] = value;
            }
        }
        
        /// <summary>
        /// The invoice print reads this: a value starting with "58" prints 58 mm wide, one
        /// containing "A5" 148 mm, "A4" 210 mm, anything else 80 mm. The default gives 80 × 96 /
        /// 25.4 ≈ 302 device-independent pixels.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80mm x 210mm (POS Thermal)")]
        public string PaperSize {
            get {
                return ((string)(this["PaperSize"]));
            }
            set {
                this["PaperSize"] = value;
            }
        }
        
        /// <summary>
        /// Stored as double; the default string "0" converts to 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Discount {
            get {
                return ((double)(this["Discount"]));
            }
            set {
                this["Discount"] = value;
            }
        }
        
        /// <summary>
        /// Stored as double, default 0.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Tax {
            get {
                return ((double)(this["Tax"]));
            }
            set {
                this["Tax"] = value;
            }
        }
        
        /// <summary>
        /// Stored as int, default 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int UnitStyle {
            get {
                return ((int)(this["UnitStyle"]));
            }
            set {
                this["UnitStyle"] = value;
            }
        }
        
        /// <summary>
        /// Stored as a plain string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/updates/")]
        public string UpdateServer {
            get {
                return ((string)(this["UpdateServer"]));
            }
            set {
                this["UpdateServer"] = value;
            }
        }
    }
}
