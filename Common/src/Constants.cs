/*
 * Groups fixed values shared across the program into nested static classes: role names, indicator
 * type names with their scale limits, license features, remote display kinds, default accounts,
 * project text, scale name and channel bounds, and snapshot age bounds. Several groups pair single
 * constants with a collection listing them, so callers can use one value by name or enumerate the
 * whole set. The indicator group also maps each type name to a scale count, so the type strings
 * act as keys in two places.
 */
using System.Collections.Generic;

namespace Common; 

public static class Constants {
    public static class ApplicationRole {
        public const string ADMIN = "Administrator";
        public const string USER = "User";

        public static readonly IEnumerable<string> Roles = new List<string> { ADMIN, USER };
    }

    public static class Indicator {
        /// <summary>
        /// The default names TYPE_1280 rather than repeating its text, so it follows any change to
        /// that string; a const may refer to one declared further down.
        /// </summary>
        public const string DEFAULT_INDICATOR_TYPE = TYPE_1280;
        public const int INDICATOR_TYPE_MAX_LENGTH = 100;
        public const int IPADDRESS_MAX_LENGTH = 1024;
        public const string TYPE_1280 = "1280 Enterprise";
        public const string TYPE_920 = "920i";
        public const string TYPE_880 = "880 Performance";
        public const string TYPE_820 = "820i";
        public const string TYPE_720 = "720i";
        public const string TYPE_710 = "IQ+710";
        public const string TYPE_680 = "680 Synergy";
        public const string TYPE_682 = "682 Synergy";
        public const string TYPE_520 = "520";
        public const string TYPE_480 = "480 Legend";
        public const string TYPE_420 = "420 Plus";
        public const string TYPE_355 = "IQ+355";
        public const string TYPE_VIRTUI2 = "Virtui2";
        public const string TYPE_CARD738 = "Cardinal 738";
        public const string TYPE_AVERYE1105 = "Avery Weigh-Tronix E1105";
        public const string TYPE_WI127 = "Avery Weigh-Tronix WI127";
        public const string TYPE_TOLEDO8530 = "Toledo 8530";
        public const string TYPE_DINI_SCT2200 = "SCT-2200";

        /// <summary>
        /// Holds each of the eighteen type constants once, but TYPE_682 comes before TYPE_680, so
        /// enumeration order differs from declaration order.
        /// </summary>
        public static readonly IEnumerable<string> IndicatorTypes = new List<string> { TYPE_1280, TYPE_920, TYPE_880, TYPE_820, TYPE_720, TYPE_710, TYPE_682, TYPE_680, TYPE_520, TYPE_480, TYPE_420, TYPE_355, TYPE_VIRTUI2, TYPE_CARD738, TYPE_AVERYE1105, TYPE_WI127, TYPE_TOLEDO8530, TYPE_DINI_SCT2200 };

        /// <summary>
        /// Has one entry per string in IndicatorTypes, matched by exact, case-sensitive comparison
        /// since no comparer is given. Counts run from 1 to 32, and only TYPE_1280, TYPE_920,
        /// TYPE_820 and TYPE_VIRTUI2 exceed 1.
        /// </summary>
        public static readonly Dictionary<string, int> MaxScalesPerIndicatorType = new() {
            {TYPE_1280,8},
            {TYPE_920,32},
            {TYPE_880,1 },
            {TYPE_820,3 },
            {TYPE_720,1 },
            {TYPE_710, 1 },
            {TYPE_682, 1 },
            {TYPE_680, 1 },
            {TYPE_520, 1 },
            {TYPE_480, 1 },
            {TYPE_420, 1 },
            {TYPE_355, 1 },
            {TYPE_VIRTUI2,5 },
            {TYPE_CARD738,1 },
            {TYPE_AVERYE1105,1 },
            {TYPE_WI127,1 },
            {TYPE_TOLEDO8530,1 },
            {TYPE_DINI_SCT2200,1 }
        };
    }

    public static class LicenseFeatures {
        public const string BASE = "Base Application";

        public static readonly IEnumerable<string> Features = new List<string> { BASE };
    }

    public static class RemoteDisplay {
        public const int REMOTE_DISPLAY_KIND_MAX_LENGTH = 50;
        public const string REMOTE_DISPLAY_LASERLIGHT2 = "LaserLight 2";

        public static readonly List<string> RemoteDisplayKinds = new() { REMOTE_DISPLAY_LASERLIGHT2 };
    }

    public static class Accounts {
        public const string DEFAULT_ACCT = "admin@localhost";
        public const string DEFAULT_APP_ACCT = "appadmin@northwind.example";
    }

    public static class ConfigurationSetting {
        public const string DEFAULT_LICENSE_KEY = "";
    }

    public static class Project {
        public const string COPYRIGHT = "© 2023-2024 Northwind Instruments";
        public const string PROJECT_NAME = "NW Web Display";
    }

    public static class Scale {
        public const int NAME_MAX_LENGTH = 50;

        public const int CHANNEL_MIN_VALUE = 1;
        /// <summary>
        /// Equals the largest per-indicator scale count, the 32 given for TYPE_920.
        /// </summary>
        public const int CHANNEL_MAX_VALUE = 32;
    }

    public static class Snapshots {
        public const int MIN_SNAPSHOT_AGE_SECONDS = 1;
        /// <summary>
        /// Sits inside the range set by the minimum of 1 and maximum of 10 seconds.
        /// </summary>
        public const int DEFAULT_SNAPSHOT_AGE_SECONDS = 3;
        public const int MAX_SNAPSHOT_AGE_SECONDS = 10;
    }
}
