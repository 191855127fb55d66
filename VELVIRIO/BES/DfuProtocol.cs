/*
 * Talks to a module over a line-based text protocol through SerialPortWrapper, writing command
 * lines and reading reply lines until a terminator line or a read timeout. Settings are read by
 * sending "SET" and then "INFO" and searching the combined lines by prefix. Settings are changed
 * by writing "SET ..." lines with no per-line acknowledgement, followed by Reset, which sends
 * "RESET" and waits for "READY.". All methods share one port, so each read loop assumes the lines
 * it receives answer its own command.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Serial.Common;
using System.Text.RegularExpressions;

namespace VELVIRIO.BES
{
    public class DfuProtocol
    {
        /// <summary>
        /// Keys of the dictionary returned by GetBlueGigaSettings.
        /// </summary>
        public const string VERSION_SETTING = "Version";
        public const string MAC_SETTING = "MAC";
        public const string NAME_SETTING = "Name";
        public const string PASSWORD_SETTING = "Password";

        public const string HFP_PROFILE_SETTING = "HFP";
        public const string A2DP_PROFILE_SETTING = "A2DP";
        public const string AVR_PROFILE_SETTING = "AVR";
        public const string PAIRED_PHONE_COUNT_SETTING = "PAIRED";

        /// <summary>
        /// Line prefixes searched for in the "SET" listing; SetAuthentication also writes the name
        /// and password prefixes followed by the new value.
        /// </summary>
        private const string MAC_SETTING_STRING = "SET BT BDADDR ";
        private const string NAME_SETTING_STRING = "SET BT NAME ";
        private const string PASSWORD_SETTING_STRING = "SET BT AUTH * ";
        /// <summary>
        /// Matches from a digit, through "build", to a later digit; the first match in the first
        /// matching line becomes the version.
        /// </summary>
        private const string VERSION_SETTING_PATTERN = "(\\d.+build.+\\d)";

        private const string HFP_PROFILE_STRING = "SET PROFILE HFP";
        private const string A2DP_PROFILE_STRING = "SET PROFILE A2DP SINK";
        private const string AVR_PROFILE_STRING = "SET PROFILE AVRCP CONTROLLER";
        private const string PAIRED_PHONES_STRING = "SET BT PAIR";

        private const string DEFAULT_PASSWORD = "0000";
        private const string RESET_PAIRINGS_COMMAND = "SET BT PAIR *";

        private readonly SerialPortWrapper _port;

        #region Constants
        /// <summary>
        /// Written line by line in this order by FactoryReset; the last entry equals
        /// RESET_PAIRINGS_COMMAND, so a factory reset also clears pairings.
        /// </summary>
        private readonly List<string> _factorySettings = new List<string>
             {
                 "SET BT NAME BlueSTAR II",
                 "SET BT CLASS 200428",
                 "SET BT AUTH * 0000",
                 "SET PROFILE HFP ON",
                 "SET PROFILE SPP",
                 "SET CONTROL RINGTONE 5(:ed;cc:cdef;ggge",
                 "SET CONTROL ECHO 5",
                 "SET CONTROL CD 10 0",
                 "SET CONTROL GAIN 8 8 DEFAULT",
                 "SET CONTROL PREAMP 0 1",
                 "SET BT PAIR *"
             };
        #endregion

        public DfuProtocol(SerialPortWrapper port)
        {
            _port = port;
        }

        public List<string> GetRawData()
        {
            return GetParams();
        }

        /// <summary>
        /// Each value comes from the first line that starts with its prefix, compared ignoring
        /// case, with the prefix removed: "SET BT NAME Foo" gives "Foo". The password falls back to
        /// "0000" when absent, but the MAC, name and version lines have no fallback and must be
        /// present. The three profile entries are "True" or "False" depending on whether any
        /// matching line exists. PAIRED counts lines starting with "SET BT PAIR", compared
        /// case-sensitively under the current culture.
        /// </summary>
        public Dictionary<string, string> GetBlueGigaSettings()
        {
            var parameters = GetParams();

            var settings = new Dictionary<string, string>();

            var param = parameters.Find(p => p.StartsWith(MAC_SETTING_STRING, StringComparison.InvariantCultureIgnoreCase));
            settings.Add(MAC_SETTING, param.Remove(0, MAC_SETTING_STRING.Length));

            param = parameters.Find(p => p.StartsWith(NAME_SETTING_STRING, StringComparison.InvariantCultureIgnoreCase));
            settings.Add(NAME_SETTING, param.Remove(0, NAME_SETTING_STRING.Length));

            param = parameters.Find(p => p.StartsWith(PASSWORD_SETTING_STRING, StringComparison.InvariantCultureIgnoreCase));
            if (param != null)
            {
                settings.Add(PASSWORD_SETTING, param.Remove(0, PASSWORD_SETTING_STRING.Length));
            }
            else
            {
                settings.Add(PASSWORD_SETTING, DEFAULT_PASSWORD);
            }

            param = parameters.Find(p => Regex.IsMatch(p, VERSION_SETTING_PATTERN));
            settings.Add(VERSION_SETTING, Regex.Matches(param, VERSION_SETTING_PATTERN)[0].Value);

            param = parameters.Find(p => p.StartsWith(HFP_PROFILE_STRING, StringComparison.InvariantCultureIgnoreCase));
            settings.Add(HFP_PROFILE_SETTING, (param != null).ToString());

            param = parameters.Find(p => p.StartsWith(A2DP_PROFILE_STRING, StringComparison.InvariantCultureIgnoreCase));
            settings.Add(A2DP_PROFILE_SETTING, (param != null).ToString());

            param = parameters.Find(p => p.StartsWith(AVR_PROFILE_STRING, StringComparison.InvariantCultureIgnoreCase));
            settings.Add(AVR_PROFILE_SETTING, (param != null).ToString());

            settings.Add(PAIRED_PHONE_COUNT_SETTING,
                parameters.Count(s => s.StartsWith(PAIRED_PHONES_STRING)).ToString());

            return settings;
        }

        /// <summary>
        /// Each flag writes a line either way, in HFP, A2DP, AVRCP order. Enabling A2DP also writes
        /// class 240428, and disabling writes 200428, the value in the factory list. The trailing
        /// Reset blocks until "READY." or a timeout.
        /// </summary>
        public void SetProfiles(bool enableHfp, bool enableA2dp, bool enableAvr)
        {
            if (enableHfp)
            {
                _port.WriteLine("SET PROFILE HFP ON");
            }
            else
            {
                _port.WriteLine(HFP_PROFILE_STRING);
            }

            if (enableA2dp)
            {
                _port.WriteLine("SET BT CLASS 240428");
                _port.WriteLine(A2DP_PROFILE_STRING);
            }
            else
            {
                _port.WriteLine("SET BT CLASS 200428");
                _port.WriteLine("SET PROFILE A2DP");
            }

            if (enableAvr)
            {
                _port.WriteLine(AVR_PROFILE_STRING);
            }
            else
            {
                _port.WriteLine("SET PROFILE AVRCP");
            }

            Reset();
        }

        /// <summary>
        /// Sends "RESET" and discards lines until one equals "READY.", ignoring case and
        /// surrounding whitespace. A read timeout ends the wait silently, so callers cannot tell a
        /// finished reset from one that timed out.
        /// </summary>
        internal void Reset()
        {
            _port.WriteLine("RESET");

            string s = null;
            do
            {
                try
                {
                    s = _port.ReadLine().Trim();
                }
                catch (TimeoutException)
                {
                    break;
                }
            } while (String.Compare(s, "READY.", true) != 0);
        }

        public void SetAuthentication(string deviceName, string passcode)
        {
            // Name and passcode are appended as given, with no validation, using the same prefixes
            // GetBlueGigaSettings strips.
            _port.WriteLine(NAME_SETTING_STRING + deviceName);
            _port.WriteLine(PASSWORD_SETTING_STRING + passcode);
            Reset();
        }

        /// <summary>
        /// Combines the "SET" listing with the "INFO" listing, in that order; returns null when the
        /// INFO read timed out before "READY.".
        /// </summary>
        private List<string> GetParams()
        {
            var setValues = GetSetValues();
            if (setValues == null)
                return null;

            var versionInfo = GetVersionInfo();
            if (versionInfo == null)
                return null;

            var parameters = new List<string>(setValues);
            parameters.AddRange(versionInfo);

            return parameters;
        }

        /// <summary>
        /// The collected lines include the final "READY." line; a timeout returns null instead of a
        /// partial list.
        /// </summary>
        private List<string> GetVersionInfo()
        {
            _port.WriteLine("INFO");

            var infoItems = new List<string>();
            string s = null;

            do
            {
                try
                {
                    s = _port.ReadLine().Trim();
                }
                catch (TimeoutException)
                {
                    break;
                }

                infoItems.Add(s);
            } while (String.Compare(s, "READY.", true) != 0);

            return String.Compare(s, "READY.", true) == 0 ? infoItems : null;
        }

        /// <summary>
        /// The listing ends at a line equal to "SET", ignoring case, and that line is kept. On
        /// timeout the lines gathered so far are returned, so the result is never null.
        /// </summary>
        private List<string> GetSetValues()
        {
            _port.WriteLine("SET");

            var setValues = new List<string>();
            string s = null;

            do
            {
                try
                {
                    s = _port.ReadLine().Trim();
                }
                catch (TimeoutException)
                {
                    break;
                }

                setValues.Add(s);
            } while (String.Compare(s, "SET", true) != 0);

            return setValues;
        }

        public void FactoryReset()
        {
            // Lines go out back to back without reading any reply in between; only the final Reset
            // waits.
            foreach (var factorySetting in _factorySettings)
            {
                _port.WriteLine(factorySetting);
            }

            Reset();
        }

        public void ClearPhoneProfiles()
        {
            _port.WriteLine(RESET_PAIRINGS_COMMAND);
            Reset();
        }
    }
}
