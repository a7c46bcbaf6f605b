/*
 * The names of a thermostat document's fields, and the mode words as NormalizeString leaves them.
 */
namespace SOLNOTEC.Devices
{
    /// <summary>
    /// The driver treats a document that has a DSN field as a thermostat, and that field's text is
    /// the thermostat's ID.
    /// </summary>
    public static class Key
    {
        public const string DSN = "dsn";
        public const string WIFI_NAME = "wifiName";
        public const string UUV_LOCATION = "location";
        public const string CONNECTED = "connected";
        public const string EQUIP_CURRENT_MODE = "mode";
        public const string EQUIP_MODE = "text";
        public const string UV_FAN_MODE = "fanMode";
        public const string UV_TEMP = "temperature";
        public const string UV_RH = "humidity";
        public const string UUV_HEAT_COOL = "heatSetpoint";
        public const string UUV_COOL_HEAT = "coolSetpoint";
        public const string UUV_MIN = "min";
        public const string UUV_MAX = "max";
        public const string UUV_HYSTERESIS_BAND = "deadband";
        public const string UUV_RUNNING_PHASE = "runningStatus";
        public const string UUV_OPTIONS = "options";

        /// <summary>
        /// NormalizeString lowers the case and keeps only letters and digits, so "Heat/Cool"
        /// becomes "heatcool" and "Emergency Heat" becomes "emergencyheat". That is why these
        /// constants have no spaces or punctuation.
        /// </summary>
        public const string MODE_OFF = "off";
        public const string MODE_HEAT = "heat";
        public const string MODE_COOL = "cool";
        public const string MODE_AUTO = "auto";
        public const string MODE_BOTH = "heatcool";
        public const string MODE_EMERGENCY = "emergencyheat";
        public const string MODE_FAN_ONLY = "fanonly";
        /// <summary>
        /// Same text as MODE_AUTO. Which one is meant depends on whether the word is a fan mode or
        /// a system mode.
        /// </summary>
        public const string FAN_AUTO = "auto";
        public const string FAN_LOW = "low";
        public const string FAN_HIGH = "high";
    }
}
