/*
 * Keeps the simulator's form values and options in .NET application settings, with one typed
 * property per saved field. Each property is read and written through the ApplicationSettingsBase
 * indexer under a key equal to its property name. Text entries are stored as strings whatever
 * number they hold, the three int settings as plain integers, and options as bools. Values set at
 * run time stay in memory until Save is called.
 */
using System.Configuration;

namespace privoto.Properties
{
    /// <summary>
    /// The ECR Simulator's settings, saved per user. Defaults: empty text, the first item of each
    /// combo box, auto scroll of the logs on and every other flag off.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance as thread-safe and returns that same object, which is
        /// why the cast back to Settings holds.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Returns the one shared instance; a new Settings created elsewhere would be a second,
        /// separately loaded copy.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// This setting is user-scoped, so each Windows user gets a separately saved value, and the
        /// empty default applies until one is saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ecrId
        {
            // The indexer key must equal the property name, because the base class finds the
            // setting by that string and a mismatch throws SettingsPropertyNotFoundException.
            get { return (string)this["ecrId"]; }
            set { this["ecrId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string poiId
        {
            get { return (string)this["poiId"]; }
            set { this["poiId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string cashierId
        {
            get { return (string)this["cashierId"]; }
            set { this["cashierId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string providerId
        {
            get { return (string)this["providerId"]; }
            set { this["providerId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string appName
        {
            get { return (string)this["appName"]; }
            set { this["appName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string version
        {
            get { return (string)this["version"]; }
            set { this["version"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string componentDescription
        {
            get { return (string)this["componentDescription"]; }
            set { this["componentDescription"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string operatorLanguage
        {
            get { return (string)this["operatorLanguage"]; }
            set { this["operatorLanguage"] = value; }
        }

        /// <summary>
        /// This is an int with the default text "0", which the base class turns into a number
        /// through the int type converter on first read.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int printerAvailable
        {
            // The unboxing cast relies on the base class having already converted the saved text
            // to the property's int type.
            get { return (int)this["printerAvailable"]; }
            set { this["printerAvailable"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string address
        {
            get { return (string)this["address"]; }
            set { this["address"] = value; }
        }

        /// <summary>
        /// This is stored as text, although NativePoiConfiguration keeps maxMessageSize as an int,
        /// so the setting accepts any string, the empty one included.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string maxMessageSize
        {
            get { return (string)this["maxMessageSize"]; }
            set { this["maxMessageSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string tc1
        {
            get { return (string)this["tc1"]; }
            set { this["tc1"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string tc2
        {
            get { return (string)this["tc2"]; }
            set { this["tc2"] = value; }
        }

        /// <summary>
        /// This is saved as a plain int, not as a TransactionType value, so the default 0 picks the
        /// first item.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int transactionType
        {
            get { return (int)this["transactionType"]; }
            set { this["transactionType"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int transactionMode
        {
            get { return (int)this["transactionMode"]; }
            set { this["transactionMode"] = value; }
        }

        /// <summary>
        /// Amounts are kept as entered text, so no numeric check happens when the value is set or
        /// saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string amount
        {
            get { return (string)this["amount"]; }
            set { this["amount"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string amountTip
        {
            get { return (string)this["amountTip"]; }
            set { this["amountTip"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string amountCashback
        {
            get { return (string)this["amountCashback"]; }
            set { this["amountCashback"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string transactionId
        {
            get { return (string)this["transactionId"]; }
            set { this["transactionId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string currency
        {
            get { return (string)this["currency"]; }
            set { this["currency"] = value; }
        }

        /// <summary>
        /// This is kept separate from cashierId above, so the two can hold different values.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string transactionCashierId
        {
            get { return (string)this["transactionCashierId"]; }
            set { this["transactionCashierId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string merchantOption
        {
            get { return (string)this["merchantOption"]; }
            set { this["merchantOption"] = value; }
        }

        /// <summary>
        /// This entry is separate from transactionId and from the result field of the same name in
        /// AllResultFields.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string terminalTransactionId
        {
            get { return (string)this["terminalTransactionId"]; }
            set { this["terminalTransactionId"] = value; }
        }

        /// <summary>
        /// timeout is text like the other numeric entries, and its default is empty rather than a
        /// number.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string timeout
        {
            get { return (string)this["timeout"]; }
            set { this["timeout"] = value; }
        }

        /// <summary>
        /// The default "False" goes through the bool type converter, so bool defaults must be text
        /// that the converter accepts.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool autoSaveSettings
        {
            get { return (bool)this["autoSaveSettings"]; }
            set { this["autoSaveSettings"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool autoClearLogs
        {
            get { return (bool)this["autoClearLogs"]; }
            set { this["autoClearLogs"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool autoClearReceipts
        {
            get { return (bool)this["autoClearReceipts"]; }
            set { this["autoClearReceipts"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool lockUi
        {
            get { return (bool)this["lockUi"]; }
            set { this["lockUi"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool showDriverLogs
        {
            get { return (bool)this["showDriverLogs"]; }
            set { this["showDriverLogs"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool autoScrollLogs
        {
            get { return (bool)this["autoScrollLogs"]; }
            set { this["autoScrollLogs"] = value; }
        }

        /// <summary>
        /// logLinesLimitEnable and logLinesLimitCount are saved independently, so the count stays
        /// empty text by default even when the limit is enabled.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool logLinesLimitEnable
        {
            get { return (bool)this["logLinesLimitEnable"]; }
            set { this["logLinesLimitEnable"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string logLinesLimitCount
        {
            get { return (string)this["logLinesLimitCount"]; }
            set { this["logLinesLimitCount"] = value; }
        }

        /// <summary>
        /// As with every property here, renaming this one changes the key under which saved values
        /// are stored, so a renamed setting starts again from its default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string diagnosticOptions
        {
            get { return (string)this["diagnosticOptions"]; }
            set { this["diagnosticOptions"] = value; }
        }
    }
}
