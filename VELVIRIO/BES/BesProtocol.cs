/*
 * Drives a device over a serial link using short ASCII commands. Each public method builds
 * "$"-prefixed text ending in a carriage return with CreateCommand and sends it through the shared
 * ISerialCommunication. It then reads one reply and uses IsResponseValid to check that the reply
 * starts with "!" followed by the same command text. Queries return the rest of the reply decoded
 * as ASCII, skipping that echoed header. Every call is a strict send-then-receive pair on one
 * link, so each method assumes the next reply belongs to its own command and calls must not
 * overlap. GetPreAmp and SetPreAmp combine two private round trips into one numeric setting.
 */
using System;
using Serial.Common;
using System.Text;

namespace VELVIRIO.BES
{
    public class BesProtocol : IBesProtocol
    {
        /// <summary>
        /// Two bytes counted as the line ending in fixed-length replies; mode switches request
        /// CRLN_LEN + RSP_HEADER_LEN = 5 bytes, the echoed header plus the ending.
        /// </summary>
        private const Int32 CRLN_LEN = 2;
        /// <summary>
        /// Length of the echoed header, "!" plus a two-character command such as "!$V". Queries
        /// ending in "?" echo a four-byte header, so those methods start the payload at
        /// RSP_HEADER_LEN + 1.
        /// </summary>
        private const Int32 RSP_HEADER_LEN = 3;

        /// <summary>
        /// Wire codes sent to and received from the software ("$p") and hardware ("$a") preamp
        /// commands; the switch statements in GetPreAmp and SetHardwarePreAmp map them to the
        /// integers below.
        /// </summary>
        private const String SW_PREAMP_ON = "1";
        private const String SW_PREAMP_OFF = "0";
        private const String HW_PREAMP_OFF = "0";
        private const String HW_PREAMP_20_ON = "1";
        private const String HW_PREAMP_40_ON = "2";
        private const String HW_PREAMP_NOT_SET = "FF";
        /// <summary>
        /// Values exposed to callers as a single setting: 20 means the software preamp, -20 and -40
        /// the two hardware codes, 0 off.
        /// </summary>
        private const Int32 SOFTWARE_PREAMP_ON = 20;
        private const Int32 PREAMP_OFF = 0;
        private const Int32 HW_PREAMP_40 = -40;
        private const Int32 HW_PREAMP_20 = -20;

        /// <summary>
        /// The only state the class holds; every command goes through this one link.
        /// </summary>
        private readonly ISerialCommunication _serial;

        public BesProtocol(ISerialCommunication serial)
        {
            _serial = serial;
        }

        //$B
        public void SwitchToBootloader()
        {
            // The reply is read as a fixed count of five bytes rather than with the parameterless
            // ReceiveResponse used by queries, and only its first three bytes are checked; nothing
            // is returned.
            var cmd = CreateCommand("$B");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse(CRLN_LEN + RSP_HEADER_LEN);

            if (!IsResponseValid("$B", response))
            {
                throw new SerialCommunicationException("Unexpected data received");
            }
        }
        
        //$P
        public void SwitchToBlueGigaMode()
        {
            // Sends the same "$P" command as SwitchToPassThrough and checks the reply in the same
            // way.
            var cmd = CreateCommand("$P");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse(CRLN_LEN + RSP_HEADER_LEN);

            if (!IsResponseValid("$P", response))
            {
                throw new SerialCommunicationException("Unexpected data received");
            }
        }

        //$V
        public string GetVersion()
        {
            var cmd = CreateCommand("$V");
            _serial.SendCommand(cmd);
            // The reply may be of any length; the version text is everything after the three-byte
            // header, with nothing trimmed.
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$V", response))
            {
                throw new SerialCommunicationException("GetVersion. Unexpected data received");
            }
            
            var version = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return version;
        }

        //$S
        public string GetStatus()
        {
            var cmd = CreateCommand("$S");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$S", response))
            {
                throw new SerialCommunicationException("GetStatus. Unexpected data received");
            }

            // Returned as raw text without parsing; callers interpret the status string.
            var stat = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return stat;
        }

        //$H
        public string GetHealthInfo()
        {
            var cmd = CreateCommand("$H");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$H", response))
            {
                throw new SerialCommunicationException("GetHealthInfo. Unexpected data received");
            }

            var stat = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return stat;
        }

        //$v?
        public string GetVolume()
        {
            // For "$v?" the echoed header is four bytes, "!$v?", so the payload starts at offset
            // 4: a reply "!$v?12" yields "12".
            var cmd = CreateCommand("$v?");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$v?", response))
            {
                throw new SerialCommunicationException("GetVolume. Unexpected data received");
            }

            var volume = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN + 1, response.Length - (RSP_HEADER_LEN+1));
            return volume;
        }

        //$v
        public string SetVolume(int volume)
        {
            // The volume is appended in decimal, so SetVolume(15) sends "$v15" plus CR; no range
            // is enforced here. Validation accepts any reply beginning "!$v", and the result is
            // everything after those three bytes.
            var strVolume = "$v" + volume;
            var cmd = CreateCommand(strVolume);
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$v", response))
            {
                throw new SerialCommunicationException("SetVolume. Unexpected data received");
            }

            var newVolume = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return newVolume;
        }

        //$m?
        public string GetMicrophoneGain()
        {
            var cmd = CreateCommand("$m?");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$m?", response))
            {
                throw new SerialCommunicationException("GetMicrofoneGain. Unexpected data received");
            }

            var gain = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return gain;
        }

        //$m
        public string SetMicrophoneGain(int gain)
        {
            // Unlike volume, the gain goes out in uppercase hexadecimal: 10 becomes "$mA" and 255
            // "$mFF", while a negative int formats as eight hex digits, so -1 gives "$mFFFFFFFF".
            // The reply is checked only against "!$m", and the returned text skips four bytes,
            // dropping the byte that follows that header.
            string strGain = "$m" + gain.ToString("X");
            var cmd = CreateCommand(strGain);
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$m", response))
            {
                throw new SerialCommunicationException("SetMicrofoneGain. Unexpected data received");
            }

            var newGain = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return newGain;
        }

        //$o?
        public string GetOutputGain()
        {
            var cmd = CreateCommand("$o?");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$o?", response))
            {
                throw new SerialCommunicationException("GetOutputGain. Unexpected data received");
            }

            var gain = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return gain;
        }

        //$o
        public string SetOutputGain(int gain)
        {
            // Same encoding as SetMicrophoneGain with the "$o" prefix: 16 is sent as "$o10".
            string strGain = "$o" + gain.ToString("X");
            var cmd = CreateCommand(strGain);
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$o", response))
            {
                throw new SerialCommunicationException("SetMicrofoneGain. Unexpected data received");
            }

            var newGain = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return newGain;
        }

        //$p?
        private string GetSoftwarePreAmp()
        {
            // GetPreAmp compares this payload with the exact string "1", so any other text,
            // including extra characters, counts as off.
            var cmd = CreateCommand("$p?");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();
            
            if (!IsResponseValid("$p?", response))
            {
                throw new SerialCommunicationException("GetSoftwarePreAmp. Unexpected data received");
            }

            var preamp = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return preamp;
        }
        
        //$a?
        private string GetHardwarePreAmp()
        {
            // For GetPreAmp to map this payload it must be exactly "0", "1", "2" or "FF"; anything
            // else makes GetPreAmp throw.
            var cmd = CreateCommand("$a?");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();
            
            if (!IsResponseValid("$a?", response))
            {
                throw new SerialCommunicationException("GetHardwarePreAmp. Unexpected data received");
            }

            var preamp = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return preamp;
        }

        /// <summary>
        /// Always runs both queries, software first, so it costs two round trips even when the
        /// software answer decides the result. A software value of "1" wins over any hardware value
        /// and yields "20". Otherwise the hardware code maps "0" and "FF" to "0", "1" to "-20" and
        /// "2" to "-40". Example: software "0" and hardware "2" return "-40".
        /// </summary>
        public string GetPreAmp()
        {
            var softwarePreAmp = GetSoftwarePreAmp();
            var hardwarePreAmp = GetHardwarePreAmp();

            if (softwarePreAmp == SW_PREAMP_ON)
            {
                return SOFTWARE_PREAMP_ON.ToString();
            }

            switch (hardwarePreAmp)
            {
                case HW_PREAMP_OFF:
                case HW_PREAMP_NOT_SET:
                    return PREAMP_OFF.ToString();
                case HW_PREAMP_20_ON:
                    return HW_PREAMP_20.ToString();
                case HW_PREAMP_40_ON:
                    return HW_PREAMP_40.ToString();
                default:
                    // Unlike a header mismatch, an unknown hardware code surfaces as
                    // InvalidOperationException.
                    throw new InvalidOperationException("Unexpected PreAmp value");
            }
        }

        //$p
        private string SetSoftwarePreAmp(bool preamp)
        {
            // True sends "$p1" and false sends "$p0"; the return value is the reply text after its
            // first four bytes.
            var strPreamp = "$p" + (preamp ? SW_PREAMP_ON : SW_PREAMP_OFF);
            var cmd = CreateCommand(strPreamp);
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$p", response))
            {
                throw new SerialCommunicationException("SetSoftwarePreAmp. Unexpected data received");
            }

            var newPreamp = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return newPreamp;
        }
        
        // $a
        private string SetHardwarePreAmp(int preamp)
        {
            string strPreamp;
            // Only -40 and -20 select a hardware code; every other value, including 20 and 0,
            // sends "$a0".
            switch (preamp)
            {
                case HW_PREAMP_40:
                    strPreamp = "$a" + HW_PREAMP_40_ON;
                    break;
                case HW_PREAMP_20:
                    strPreamp = "$a" + HW_PREAMP_20_ON;
                    break;
                default:
                    strPreamp = "$a" + HW_PREAMP_OFF;
                    break;
            }

            var cmd = CreateCommand(strPreamp);
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();
            if (!IsResponseValid("$a", response))
            {
                throw new SerialCommunicationException("SetSoftwarePreAmp. Unexpected data received");
            }

            var newPreamp = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN+1, response.Length - (RSP_HEADER_LEN+1));
            return newPreamp;
        }

        /// <summary>
        /// Sets the hardware preamp first, then the software one, and returns only the software
        /// reply; the hardware reply is validated and then discarded. SetPreAmp(-20) sends "$a1"
        /// then "$p0", SetPreAmp(20) sends "$a0" then "$p1", and an unmapped value such as 5 sends
        /// "$a0" then "$p0". If the second command fails, the hardware command has already been
        /// sent.
        /// </summary>
        public string SetPreAmp(int preamp)
        {
            SetHardwarePreAmp(preamp);
            return SetSoftwarePreAmp(preamp == SOFTWARE_PREAMP_ON);
        }

        //$C
        public string GetCellPhoneInfo()
        {
            var cmd = CreateCommand("$C");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$C", response))
            {
                throw new SerialCommunicationException("GetCellPhoneInfo. Unexpected data received");
            }

            var info = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return info;
        }

         //$c
        public string GetCallerId()
        {
            // Lowercase "$c" is a different command from "$C"; IsResponseValid compares bytes
            // exactly, so the case of the echoed header matters.
            var cmd = CreateCommand("$c");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$c", response))
            {
                throw new SerialCommunicationException("GetCallerID. Unexpected data received");
            }

            var callerID = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return callerID;
        }

        //$P
        public void SwitchToPassThrough()
        {
            var passThroughCmd = CreateCommand("$P");
            _serial.SendCommand(passThroughCmd);
            var response = _serial.ReceiveResponse(CRLN_LEN + RSP_HEADER_LEN);

            if (!IsResponseValid("$P", response))
            {
                throw new SerialCommunicationException("SwitchToPassThrough. Unexpected data received");
            }
        }

        //$N
        public void ExitSpecialMode()
        {
            var cmd = CreateCommand("$N");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse(CRLN_LEN + RSP_HEADER_LEN);

            if (!IsResponseValid("$N", response))
            {
                throw new SerialCommunicationException("ExitSpecialMode. Unexpected data received");
            }
        }

        //Raw data
        public void SendRawData(byte[] data)
        {
            // Bytes go out exactly as given: no carriage return is added and no reply is read or
            // checked.
            _serial.SendCommand(data);
        }

        //$M
        public string Mute()
        {
            // Returns whatever follows "!$M" in the reply, undecoded beyond ASCII.
            var cmd = CreateCommand("$M");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$M", response))
            {
                throw new SerialCommunicationException("GetVersion. Unexpected data received");
            }

            var data = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return data;
        }

        //$U
        public string Unmute()
        {
            var cmd = CreateCommand("$U");
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse();

            if (!IsResponseValid("$U", response))
            {
                throw new SerialCommunicationException("GetVersion. Unexpected data received");
            }

            var data = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN, response.Length - RSP_HEADER_LEN);
            return data;
        }
        
        //$D
        public void SwitchDumpMode()
        {
            var cmd = CreateCommand("$D");
            _serial.SendCommand(cmd);
            // Reads only three bytes, the header alone, where the other mode switches read five.
            var response = _serial.ReceiveResponse(RSP_HEADER_LEN);

            if (!IsResponseValid("$D", response))
            {
                throw new SerialCommunicationException("SwitchDumpMode. Unexpected data received");
            }
        }

        //$b?
        public string GetUnitConfiguration()
        {
            var cmd = CreateCommand("$b?");
            _serial.SendCommand(cmd);
            // Reads a fixed 12 bytes; after the four-byte "!$b?" header, at most eight bytes of
            // configuration text remain.
            var response = _serial.ReceiveResponse(12);

            if (!IsResponseValid("$b?", response))
            {
                throw new SerialCommunicationException("SwitchDumpMode. Unexpected data received");
            }

            var data = ASCIIEncoding.ASCII.GetString(response, RSP_HEADER_LEN + 1, response.Length - (RSP_HEADER_LEN+1));
            return data;
        }

        /// <summary>
        /// Checks only a prefix: the reply must begin with "!" plus the request, matched byte for
        /// byte and case-sensitively, and anything after it is ignored. So "$v" accepts any reply
        /// starting "!$v", and "$P" replies are told apart from "$p" ones.
        /// </summary>
        private bool IsResponseValid(string request, byte[] response)
        {
            // A reply shorter than the expected header would make the byte loop read past the end,
            // so it is rejected first; for a "?" query the header is 4 bytes.
            var header = "!" + request;
            var headerArray = ASCIIEncoding.ASCII.GetBytes(header);
            if (response.Length < headerArray.Length)
                return false;

            for (var i = 0; i < headerArray.Length; i++)
            {
                if (headerArray[i] != response[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Encodes the text as ASCII, appends any extra bytes and ends with one carriage return;
        /// "$v?" becomes 24 76 3F 0D, a length of 3 + 0 + 1. Every caller here passes no extra
        /// bytes.
        /// </summary>
        private byte[] CreateCommand(string command, params byte[] args)
        {
            var commandBytes = ASCIIEncoding.ASCII.GetBytes(command);
            var resultCmdData = new byte[commandBytes.Length + args.Length + 1];
            Buffer.BlockCopy(commandBytes, 0, resultCmdData, 0, commandBytes.Length);
            Buffer.BlockCopy(args, 0, resultCmdData, commandBytes.Length, args.Length);

            resultCmdData[resultCmdData.Length - 1] = 0x0d; // '\CR'

            return resultCmdData;
        }
    }
}
