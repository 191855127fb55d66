/*
 * Collects device state parsed from reply strings, either comma-separated or single values. Each
 * internal setter fills one group of properties and sets that group's Success flag. A group stays
 * at its defaults, with its flag false, until its setter runs. Deserialize fills only the status
 * group. GetSettingsList reads the flags to print "n/a" for groups that never loaded. The device
 * configuration is kept as a private bit mask that HasFm and HasSwMicrophone test.
 */
using System;
using System.Text;
using System.Globalization;

namespace VELVIRIO.BES {
	public class DeviceStatusInfo {
		private const char SEPARATOR = ',';

		// Status settings
		public bool StatusSuccess {
			get;
			private set;
		}
		public bool HealthSuccess {
			get;
			private set;
		}
		public bool PhoneInfoSuccess {
			get;
			private set;
		}
		public bool VolumeSuccess {
			get;
			private set;
		}
		public bool MicGainSuccess {
			get;
			private set;
		}
		public bool CallerIdSuccess {
			get;
			private set;
		}
		public bool PreAmpSuccess {
			get;
			private set;
		}
		public bool DeviceConfigSuccess {
			get;
			private set;
		}

		public DeviceStatusInfo() {
		}

		public static DeviceStatusInfo Deserialize(string statusString) {
			DeviceStatusInfo info = new DeviceStatusInfo();
			info.SetStatus(statusString);

			return info;
		}

		/// <summary>
		/// Expects at least four fields. A field that fails to parse falls back to Test for State
		/// and to None for the others. Example: "2,0,1,3" sets all four values from the numbers.
		/// </summary>
		internal void SetStatus(string statusString) {
			string[] parts = statusString.Split(SEPARATOR);

			int value;
			State    = (BesState)(int.TryParse(parts[0], out value) ? value : (int)BesState.Test);
			Button   = (BesButton)(int.TryParse(parts[1], out value) ? value : (int)BesButton.None);
			Led      = (BesLed)(int.TryParse(parts[2], out value) ? value : (int)BesLed.None);
			ProtocolType = (BesProtocolType)(int.TryParse(parts[3], out value) ? value : (int)BesProtocolType.None);

			// A reported Test state also yields false here, so it cannot be told apart from a
			// parse failure.
			StatusSuccess = State != BesState.Test;
		}

		/// <summary>
		/// Both fields must parse or both values reset to zero. The first is divided by 1000:
		/// "12500,45" gives Voltage 12.5 and Temperature 45.
		/// </summary>
		internal void SetHealthInfo(string healthString) {
			string[] parts = healthString.Split(SEPARATOR);

			int voltage, heatSink;
			if(int.TryParse(parts[0], out voltage) && int.TryParse(parts[1], out heatSink)) {
				Voltage     = voltage / 1000.0m;
				Temperature = heatSink;
				HealthSuccess = true;
			}
			else {
				Voltage     = 0m;
				Temperature = 0;
				HealthSuccess = false;
			}
		}

		/// <summary>
		/// The flag becomes true even when parsing fails. In that case Volume reads 0, not "n/a".
		/// </summary>
		internal void SetVolume(string volumeString) {
			int volumeRes;
			Volume = int.TryParse(volumeString, out volumeRes) ? volumeRes : 0;
			VolumeSuccess = true;
		}

		/// <summary>
		/// Parsed as hex, so "0x1A" or "1A" gives 26. As with volume, the flag is set even on
		/// failure.
		/// </summary>
		internal void SetMicGain(string micGainString) {
			int gainRes;
			MicGain = TryParseHexStringToInt(micGainString, out gainRes) ? gainRes : 0;
			MicGainSuccess = true;
		}

		internal void SetPreAmp(string preamp) {
			// "FF" is mapped to 0 before the decimal parse. Any other hex text such as "0A" fails
			// that parse, which clears the flag and leaves the previous PreAmp value.
			if(preamp == "FF") {
				// Undefined value, default to 0.
				preamp = "0";
			}

			int preampRes;
			if(int.TryParse(preamp, out preampRes)) {
				PreAmp = preampRes;
				PreAmpSuccess = true;
			}
			else {
				PreAmpSuccess = false;
			}
		}

		/// <summary>
		/// Expects ten fields. Call setup and hold count as true for any positive value, while the
		/// other flags need exactly 1. The tenth field is kept as raw text.
		/// </summary>
		internal void SetPhoneInfo(string phoneInfo) {
			string[] parts = phoneInfo.Split(SEPARATOR);

			// Set boolean values
			int value;
			HasService      = int.TryParse(parts[0], out value) && value == 1;
			IsCallActive    = int.TryParse(parts[1], out value) && value == 1;
			IsCallSetup     = int.TryParse(parts[2], out value) && value > 0;
			BatteryCharge   = int.TryParse(parts[3], out value) ? value : 0;
			SignalStrength  = int.TryParse(parts[4], out value) ? value : 0;
			HasBatteryWarning = int.TryParse(parts[5], out value) && value == 1;
			HasChargerConnected = int.TryParse(parts[6], out value) && value == 1;
			IsOnHold            = int.TryParse(parts[7], out value) && value > 0;
			IsRoaming           = int.TryParse(parts[8], out value) && value == 1;
			RoamingNetwork      = parts[9];

			PhoneInfoSuccess = true;
		}

		internal void SetCallerId(string callerId) {
			CallerId = callerId;
			CallerIdSuccess = true;
		}

		/// <summary>
		/// If parsing fails, the previous mask stays in place but the flag goes false, so
		/// GetSettingsList prints "n/a".
		/// </summary>
		internal void SetDeviceConfiguration(string deviceConfiguration) {
			int configRes;
			if(TryParseHexStringToInt(deviceConfiguration, out configRes)) {
				_deviceConfig = configRes;
				DeviceConfigSuccess = true;
			}
			else {
				DeviceConfigSuccess = false;
			}
		}

		/// <summary>
		/// Strips an optional "0x" or "0X" prefix, then parses as hex without a sign. Example:
		/// "0x1F" gives 31.
		/// </summary>
		private bool TryParseHexStringToInt(string hexString, out int result) {
			if(hexString.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase)) {
				hexString = hexString.Substring(2);
			}
			return int.TryParse(hexString, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
		}

		// Status settings
		public BesState State {
			get;
			private set;
		}
		public BesButton Button {
			get;
			private set;
		}
		public BesLed Led {
			get;
			private set;
		}
		public BesProtocolType ProtocolType {
			get;
			private set;
		}

		// Health settings
		public decimal Voltage {
			get;
			private set;
		}
		public int Temperature {
			get;
			private set;
		}

		// Audio settings
		public int Volume {
			get;
			private set;
		}
		public int MicGain {
			get;
			private set;
		}
		public int OutputGain {
			get;
			private set;
		}
		public int PreAmp {
			get;
			private set;
		}

		// Phone info settings
		public bool HasService {
			get;
			private set;
		}
		public bool IsCallActive {
			get;
			private set;
		}
		public bool IsCallSetup {
			get;
			private set;
		}
		public int BatteryCharge {
			get;
			private set;
		}
		public int SignalStrength {
			get;
			private set;
		}
		public bool HasBatteryWarning {
			get;
			private set;
		}
		public bool HasChargerConnected {
			get;
			private set;
		}
		public bool IsOnHold {
			get;
			private set;
		}
		public bool IsRoaming {
			get;
			private set;
		}
		public string RoamingNetwork {
			get;
			private set;
		}

		// Caller ID settings
		public string CallerId {
			get;
			private set;
		}

		// Device Configuration options
		private int _deviceConfig;
		/// <summary>
		/// A mask equal to NoInfo reports every option as absent. Otherwise the option's bits are
		/// tested against the mask.
		/// </summary>
		private bool HasConfigOption(int option) {
			if(_deviceConfig == (int)DeviceConfiguration.NoInfo) return false;
			return (_deviceConfig & option) != 0;
		}
		public bool HasFm {
			get {
				return HasConfigOption((int)DeviceConfiguration.Fm);
			}
		}
		public bool HasSwMicrophone {
			get {
				return HasConfigOption((int)DeviceConfiguration.SwMike);
			}
		}

		// Convert settings to string output to display to the user.
		public string GetSettingsList() {
			// Covers only the audio and configuration groups. The configuration line ends without
			// a trailing newline, unlike the lines before it.
			StringBuilder settings = new StringBuilder();

			settings.AppendLine("Device Settings.");
			settings.AppendFormat("Microphone Gain: {0}", MicGainSuccess ? MicGain.ToString() : "n/a").AppendLine();
			settings.AppendFormat("Pre Amp: {0}", PreAmpSuccess ? PreAmp.ToString() : "n/a").AppendLine();
			settings.AppendFormat("Volume: {0}", VolumeSuccess ? Volume.ToString() : "n/a").AppendLine();
			if(!DeviceConfigSuccess){
				settings.AppendFormat("Unit Configuration: n/a");
			}
			else {
				settings.AppendFormat("Unit Configuration. FM available: {0}. SW Mic available: {1}",
					HasFm, HasSwMicrophone);
			}

			return settings.ToString();
		}
	}
}
