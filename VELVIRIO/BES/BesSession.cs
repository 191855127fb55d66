/*
 * Drives a BES unit over one serial port, turning each request into a method that reports through
 * Progress and Completed callbacks. Most methods run on their own. Each one refuses to start while
 * _inProgress is set, stores the callbacks, wraps the shared port in a new BesSerialCommunication
 * and BesProtocol, and opens it. It then runs one or more protocol calls and turns serial timeout
 * and communication exceptions into a failed completion. Finally it clears the flag and closes the
 * port. A second style keeps one link open across calls: StartSession opens _communication,
 * GetVersion(bool) and SwitchMode(bool) reuse it, and EndSession closes it. FactoryReset and
 * ClearPhoneProfiles chain that style with DfuProtocol calls made while the unit is in BlueGiga
 * mode, and they pass no callbacks.
 */
using System;
using System.Collections.Generic;
using Serial.Common;
using System.IO.Ports;
using System.Threading;
namespace VELVIRIO.BES
{
    /// <summary>
    /// Owns the port obtained from the configuration for its whole life; Dispose closes and
    /// disposes it.
    /// </summary>
    public class BesSession : IDisposable
    {
        private int _count;
        /// <summary>
        /// The single port shared by every operation; each operation wraps it in a new
        /// communication object and calls Open on that wrapper, and most close the port again when
        /// they finish.
        /// </summary>
        private readonly SerialPortWrapper _port;
        /// <summary>
        /// Set by the callback-taking operations while they run and cleared in their finally block
        /// or on a failed open; a call that finds it set throws InvalidOperationException before
        /// touching the port.
        /// </summary>
        private bool _inProgress;

        /// <summary>
        /// Callbacks from the most recent call that supplied them; each such call overwrites both,
        /// and the helpers below skip a null one, so calls made with null callbacks report nothing.
        /// </summary>
        private Progress _progress;
        private Completed _completed;

        /// <summary>
        /// Link opened by StartSession and kept open for GetVersion(bool) and SwitchMode(bool)
        /// until EndSession; it stays null until StartSession runs.
        /// </summary>
        private BesSerialCommunication _communication;
        public BesSession(SerialConfiguration serialConfiguration)
        {
            // The port is taken once here and is used by every method until Dispose.
            _port = serialConfiguration.GetPort();
        }

        #region Helper Methods

        /// <summary>
        /// Forwards to the stored Progress callback; the null check is what lets FactoryReset and
        /// ClearPhoneProfiles run with no callbacks.
        /// </summary>
        private void SendProgressUpdate(int percentCompleted, string message)
        {
            if (_progress != null)
            {
                _progress(percentCompleted, message);
            }
        }

        /// <summary>
        /// Forwards to the stored Completed callback when one is set.
        /// </summary>
        private void SendCompleted(bool success, string message)
        {
            if (_completed != null)
            {
                _completed(success, message);
            }
        }

        #endregion

        #region Session Management

        /// <summary>
        /// Opens the shared link for the session-style calls, without checking or setting the
        /// in-progress flag. On failure it reports 100 percent and a failed completion carrying the
        /// open error, then returns false. On success it sends no completion and leaves the port
        /// open, so the caller ends the session with EndSession.
        /// </summary>
        public bool StartSession(Progress progress, Completed completed)
        {
           
            _progress = progress;
            _completed = completed;
            _communication = new BesSerialCommunication(_port);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = _communication.Open(out errorMessage);
            if (!opened)
            {
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return false;
            }
            return true;
        }

     
        /// <summary>
        /// Closes the link from StartSession and does nothing if StartSession never ran; the port
        /// object itself is only disposed by Dispose.
        /// </summary>
        public void EndSession()
        {
            if (_communication != null)
            {
                _communication.Close();
            }
        }

        /// <summary>
        /// Reads the version over the link from StartSession, which must have run first. A failure
        /// always sends a completion. A success sends one only when callComplete is true, so a
        /// caller can chain further session calls and report once at the end. Returns an empty
        /// string on failure.
        /// </summary>
        public string GetVersion(bool callComplete)
        {
            var version = String.Empty;
            IBesProtocol protocol = new BesProtocol(_communication);
            bool success = false;
            var message = String.Empty;
            try
            {
                SendProgressUpdate(50, "Sending Request");
                version = protocol.GetVersion();
                success = true;
                // A non-empty message on success keeps the Unknown error substitution below from
                // firing.
                message = "Success";
                SendProgressUpdate(100, "Version Read Successfully");
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                // The message is still empty here only when an exception of another type escapes;
                // the completion then reports failure with Unknown error before that exception
                // propagates.
                if (String.IsNullOrEmpty(message))
                {
                    message = "Unknown error";
                }
                // Example: callComplete false with a successful read sends nothing; callComplete
                // false with a timeout still sends (false, timeout message).
                if (!success || callComplete)
                {
                    SendCompleted(success, message);
                }
            }
            return version;
        }

        /// <summary>
        /// Timeouts and communication errors are not thrown: the unit may drop the link while it
        /// restarts into programming mode. They reach the completion as a failure.
        /// </summary>
        public void SwitchToBootloader(Progress progress, Completed completed)
        {
           
            // Opens its own link on the shared port rather than using the one from StartSession,
            // and does not check or set the in-progress flag.
            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            string errorMessage;
            bool bOpened = com.Open(out errorMessage);
            if (!bOpened)
            {
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return;
            }

            SendProgressUpdate(0, "Switching to Programming Mode");

            // A null message stands for success: the completion below passes message == null as
            // its success flag, so only a caught exception turns the result into failure.
            string message = null;
            try
            {
                protocol.SwitchToBootloader();
                SendProgressUpdate(50, "Switching to Programming Mode");
            }
            catch (SerialTimeoutException te)
            {
                message = te.Message;
            }
            catch (SerialCommunicationException ex)
            {
                message = ex.Message;
            }
            finally
            {
                // The port is closed and the completion sent from finally, so both also happen
                // when an exception of another type leaves the method.
                SendProgressUpdate(100, "Switching to Programming Mode");
                _port.Close();
                SendCompleted(message == null, message);
            }
        }

        #endregion

        /// <summary>
        /// Reads the version on its own link and closes the port afterwards. Returns null when the
        /// open or the read fails. On success the completion carries a null message.
        /// </summary>
        public string GetVersion(Progress progress, Completed completed)
        {
            // The flag is checked before the callbacks are stored, so a rejected call leaves the
            // running operation's callbacks in place.
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;
            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            String version = null;
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                // The flag must be cleared here because the finally block below is not reached on
                // a failed open.
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return version;
            }

            bool success = false;
            string message = null;

            try
            {
                SendProgressUpdate(50, "Sending Request");
                version = protocol.GetVersion();
                success = true;
                SendProgressUpdate(100, "Version Read Successfully");
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
                // Sending the completion from finally means it also fires when an exception of
                // another type escapes; several methods below send it after finally instead.
                SendCompleted(success, message);
            }
            return version;
        }


        /// <summary>
        /// Gathers status, health, volume, phone and caller ID in five protocol calls, in that
        /// order, feeding each reply into one DeviceStatusInfo. Returns null only when the open
        /// fails. After a caught exception it returns whatever was filled in so far, together with
        /// a failed completion.
        /// </summary>
        public DeviceStatusInfo GetDeviceStatusInfo(Progress progress, Completed completed)
        {
            _count++;
            
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return null;
            }
            
            bool success = false;
            // Initialised so that a failure on the very first call still returns a non-null
            // object; Deserialize replaces it once GetStatus answers.
            DeviceStatusInfo status = new DeviceStatusInfo();
            string message = null;
            try
            {
                string response = protocol.GetStatus();
                // Deserialize builds the object from the status reply and the later Set calls add
                // to it, so this step comes first.
                status = DeviceStatusInfo.Deserialize(response);
                response = protocol.GetHealthInfo();
                status.SetHealthInfo(response);
                response = protocol.GetVolume();
                status.SetVolume(response);
                response = protocol.GetCellPhoneInfo();
                status.SetPhoneInfo(response);
                response = protocol.GetCallerId();
                status.SetCallerId(response);
                success = true;
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
            }
            // Sent after finally, so an exception of another type still closes the port and clears
            // the flag but sends no completion.
            SendCompleted(success, message);
            return status;

        }


        /// <summary>
        /// Returns the volume, or -1 when the open fails, when a serial exception is caught, or
        /// when DeviceStatusInfo reports VolumeSuccess false. In that last case the completion
        /// reports failure with a null message, since no exception supplied one.
        /// </summary>
        public int GetVolume(Progress progress, Completed completed)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return -1;
            }
            
            bool success = false;
            string message = null;
            int result = -1;
            try
            {
                // A throwaway DeviceStatusInfo is used only to interpret the raw volume reply.
                var status = new DeviceStatusInfo();
                status.SetVolume(protocol.GetVolume());
                if (status.VolumeSuccess)
                {
                    result = status.Volume;
                }
                success = status.VolumeSuccess;
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
            }
            SendCompleted(success, message);
            return result ;
        }

        /// <summary>
        /// Mirrors GetVolume for the microphone gain: -1 on a failed open, on a caught exception or
        /// when MicGainSuccess is false.
        /// </summary>
        public int GetMicGain(Progress progress, Completed completed)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return -1;
            }

            // Left unassigned here; every path through the try block or the catches assigns it
            // before it is used.
            bool success;
            string message = null;
            int result = -1;
            try
            {
                var status = new DeviceStatusInfo();
                status.SetMicGain(protocol.GetMicrophoneGain());
                if (status.MicGainSuccess)
                {
                    result = status.MicGain;
                }
                success = status.MicGainSuccess;
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
            }
            SendCompleted(success, message);
            return result;
        }


        /// <summary>
        /// Sends one volume command with the value as given. The reply string from SetVolume is
        /// discarded, so success means only that no serial exception was thrown.
        /// </summary>
        public void SetVolume(int volume, Progress progress, Completed completed)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return ;
            }

            bool success;
            string message = null;
            try
            {
                protocol.SetVolume(volume);
                success = true;
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
            }
            SendCompleted(success, message);
            return;
        }

        /// <summary>
        /// Same shape as SetVolume, for the microphone gain.
        /// </summary>
        public void SetMicGain(int gain, Progress progress, Completed completed)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return ;
            }
            bool success;
            string message = null;
            try
            {
                protocol.SetMicrophoneGain(gain);
                success = true;
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
            }
            SendCompleted(success, message);
            return ;
        }


        /// <summary>
        /// Reads microphone gain, unit configuration, pre-amp and volume into one DeviceStatusInfo.
        /// With callCompleted true it opens the link, closes the port afterwards and sends a
        /// completion. With false it skips the open, leaves the port open and sends only progress
        /// updates. Returns null only when the open fails; otherwise it returns the object as
        /// filled so far.
        /// </summary>
        public DeviceStatusInfo GetGainSettings(Progress progress, Completed completed, bool callCompleted = true)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            // Short-circuit: when callCompleted is false, Open is not called at all and this
            // branch cannot be taken.
            if (callCompleted && !com.Open(out errorMessage))
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return null;
            }
            bool success;

            var status = new DeviceStatusInfo();
            string message = null;

            try
            {
                var response = protocol.GetMicrophoneGain();
                status.SetMicGain(response);
                // The pre-amp check below tests HasSwMicrophone, so the configuration reply is
                // applied before it.
                response = protocol.GetUnitConfiguration();
                status.SetDeviceConfiguration(response);
                response = protocol.GetPreAmp();
                status.SetPreAmp(response);
                // Example: a unit without a software microphone that reports a pre-amp of -3 has
                // the value set again from the string "0"; with a software microphone the negative
                // value is kept.
                if (!status.HasSwMicrophone && status.PreAmp < 0)
                {
                    status.SetPreAmp("0");
                }
                response = protocol.GetVolume();
                status.SetVolume(response);
                success = true;
            }
            catch (SerialTimeoutException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                if (callCompleted)
                {
                    _port.Close();
                }
            }
            if (callCompleted)
            {
                SendCompleted(success, message);
            }
            return status;
        }

        /// <summary>
        /// Writes the microphone gain, then the pre-amp, over one link. If the gain write throws,
        /// the pre-amp is never sent. Replies are discarded as in SetVolume.
        /// </summary>
        public void SetGainSettings(int micGain, int preAmp, Progress progress, Completed completed)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;
            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return ;
            }

            bool success;
            string message = null;
            try
            {
                protocol.SetMicrophoneGain(micGain);
                protocol.SetPreAmp(preAmp);
                success = true;
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
            }
            SendCompleted(success, message);
            return ;
        }


        /// <summary>
        /// Puts the unit in pass-through, streams each command buffer as raw bytes in order, then
        /// exits the special mode. An empty sequence still switches in and out. A caught exception
        /// skips the remaining buffers and the exit call, while the port is still closed and the
        /// completion sent from finally.
        /// </summary>
        public void ProgramBlueGiga(IEnumerable<byte[]> commands, Progress progress, Completed completed)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return;
            }

            bool success = false;
            string message = null;
            try
            {
                protocol.SwitchToPassThrough();
                foreach (var command in commands)
                {
                    protocol.SendRawData(command);
                }
                protocol.ExitSpecialMode();
                success = true;
                SendProgressUpdate(100, "BlueGiga was programmed");
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
                SendCompleted(success, message);
            }
            
        }


        /// <summary>
        /// Works like ProgramBlueGiga, but mutes first. After the last buffer it waits for one
        /// reply through a BgSerialCommunications built on the same port with a ten second
        /// TimeSpan, then exits the mode and unmutes. If any step throws, the later ExitSpecialMode
        /// and Unmute calls are skipped.
        /// </summary>
        public void SetBlueGigaTune(IEnumerable<byte[]> commands, Progress progress, Completed completed)
        {
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return;
            }

            bool success = false;
            string message = null;
            try
            {
                protocol.Mute();
                
                protocol.SwitchToPassThrough();
                foreach (var command in commands)
                {
                    protocol.SendRawData(command);
                }
                //Get response
                var responseCom = new BgSerialCommunications(_port, TimeSpan.FromSeconds(10));
                // The received reply is discarded; only an exception from this call changes the
                // outcome.
                responseCom.ReceiveResponse(-1);
                protocol.ExitSpecialMode();
                protocol.Unmute();
                success = true;
                SendProgressUpdate(100, "BlueGiga was programmed");
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
                SendCompleted(success, message);
            }

        }


        /// <summary>
        /// Uses the shared link from StartSession and leaves the port open. Unlike the other
        /// overload, it also handles BlueGiga mode. Returns whether the unit switched.
        /// </summary>
        public bool SwitchMode(DeviceMode deviceMode, bool callComplete)
        {
                // Relies on _communication set by StartSession.
                IBesProtocol protocol = new BesProtocol(_communication);
                bool success;
                string message = null;
                try
                {
                    switch (deviceMode)
                    {
                        case DeviceMode.Normal:
                            protocol.ExitSpecialMode();
                            break;
                        case DeviceMode.PassThrough:
                            protocol.SwitchToPassThrough();
                            break;
                        case DeviceMode.Dump:
                            protocol.SwitchDumpMode();
                            break;
                        case DeviceMode.Bootloader:
                            protocol.SwitchToBootloader();
                            break;
                        case DeviceMode.BlueGiga:
                            protocol.SwitchToBlueGigaMode();
                            break;
                        // Any value without a case reaches here and is still reported as success,
                        // with nothing sent to the unit.
                        default:
                            break;
                    }
                    success = true;
                }
                catch (SerialTimeoutException te)
                {
                    SendProgressUpdate(100, te.Message);
                    message = te.Message;
                    success = false;
                }
                catch (SerialCommunicationException ex)
                {
                    SendProgressUpdate(100, ex.Message);
                    message = ex.Message;
                    success = false;
                }
                finally
                {
                    _inProgress = false;
                }
                // Same completion rule as GetVersion(bool): failures always complete, and
                // successes complete only when callComplete is true.
                if (!success || callComplete)
                {
                    SendCompleted(success, message);
                }
                return success;
        }

        /// <summary>
        /// Switches modes on its own link and closes the port afterwards. DeviceMode.BlueGiga has
        /// no case here, so it falls to default and is reported as success with no command sent;
        /// the session overload above handles that mode.
        /// </summary>
        public void SwitchMode(DeviceMode deviceMode, Progress progress, Completed completed)
        {
            _count++;
            if (_inProgress)
                throw new InvalidOperationException("Can perform only one operation at a time.");
            _inProgress = true;

            _progress = progress;
            _completed = completed;

            var com = new BesSerialCommunication(_port);
            IBesProtocol protocol = new BesProtocol(com);
            SendProgressUpdate(0, "Connecting to device");
            string errorMessage;
            bool opened = com.Open(out errorMessage);
            if (!opened)
            {
                _inProgress = false;
                SendProgressUpdate(100, errorMessage);
                SendCompleted(false, errorMessage);
                return;
            }

            bool success;
            string message = null;
            try
            {
                switch (deviceMode)
                {
                    case DeviceMode.Normal:
                        protocol.ExitSpecialMode();
                        break;
                    case DeviceMode.PassThrough:
                        protocol.SwitchToPassThrough();
                        break;
                    case DeviceMode.Dump:
                        protocol.SwitchDumpMode();
                        break;
                    case DeviceMode.Bootloader:
                        protocol.SwitchToBootloader();
                        break;
                    default:
                        break;
                }
                success = true;
            }
            catch (SerialTimeoutException te)
            {
                SendProgressUpdate(100, te.Message);
                message = te.Message;
                success = false;
            }
            catch (SerialCommunicationException ex)
            {
                SendProgressUpdate(100, ex.Message);
                message = ex.Message;
                success = false;
            }
            finally
            {
                _inProgress = false;
                _port.Close();
            }
            SendCompleted(success, message);
        }

        /// <summary>
        /// Reads the module's settings through a DfuProtocol over the shared port, with no open,
        /// close, callbacks or in-progress check; ClearPhoneProfiles calls it while the unit is in
        /// BlueGiga mode.
        /// </summary>
        public Dictionary<string, string> GetBlueGigaSettings()
        {
            var dfuProtocol = new DfuProtocol(_port);
            return dfuProtocol.GetBlueGigaSettings();
        }

        /// <summary>
        /// Same path, returning the list from GetRawData instead of a dictionary.
        /// </summary>
        public List<string> GetBlueGigaSettingsRaw()
        {
            var dfuProtocol = new DfuProtocol(_port);
            return dfuProtocol.GetRawData();
        }

        /// <summary>
        /// Runs with no callbacks. Exceptions from the protocol calls are not caught and propagate
        /// to the caller; the port is closed in any case. Returns false if the unit did not switch
        /// to the module, which is then not reset.
        /// </summary>
        public bool FactoryReset(int micGain, int preAmp, int volume)
        {
            // StartSession gets null callbacks, so no progress or completion reaches anyone. On a
            // failed open it returns false before the try block, so EndSession is not run.
            if (!StartSession(null, null))
            {
                return false;
            }

            try
            {
                // A second wrapper over the same port carries the gain, pre-amp and volume writes,
                // separate from the _communication link that SwitchMode uses below.
                var protocolCommunication = new BesSerialCommunication(_port);
                IBesProtocol protocol = new BesProtocol(protocolCommunication);
                protocol.SetMicrophoneGain(micGain);
                protocol.SetPreAmp(preAmp);
                    
           
                // Pauses of 100 ms separate the pre-amp, volume and mode-switch commands.
                Thread.Sleep(100);
                protocol.SetVolume(volume);
                Thread.Sleep(100);
                // Only the switch into BlueGiga mode is checked. The result of the final switch
                // back to Normal is ignored, so true is returned once the reset call returns.
                if (!SwitchMode(DeviceMode.BlueGiga, callComplete: false))
                {
                    return false;
                }
                var dfuProtocol = new DfuProtocol(_port);
                // Profiles are set with only enableHfp true before the module reset is issued.
                SetBlueGigaProfiles(enableHfp: true, enableA2dp: false, enableAvr: false);
                dfuProtocol.FactoryReset();
                SwitchMode(DeviceMode.Normal, callComplete: true);
           
             
                return true;
            }
            finally
            {
                EndSession();
            }
        }


        /// <summary>
        /// Returns false, with no settings and nothing cleared, if the unit did not switch to the
        /// module. The port is closed in any case.
        /// </summary>
        public bool ClearPhoneProfiles(out Dictionary<string, string> settings)
        {
            
            if (!StartSession(null, null))
            {
                // The out parameter must be assigned on every return, so failure paths hand back
                // an empty dictionary.
                settings = new Dictionary<string, string>();
                return false;
            }
            try
            {
                if (!SwitchMode(DeviceMode.BlueGiga, callComplete: false))
                {
                    settings = new Dictionary<string, string>();
                    return false;
                }
                var dfuProtocol = new DfuProtocol(_port);
                dfuProtocol.ClearPhoneProfiles();
                // Settings are read after the clear and before leaving BlueGiga mode, so they come
                // from the module after the clear.
                settings = GetBlueGigaSettings();
                SwitchMode(DeviceMode.Normal, callComplete: true);
                return true;
            }
            finally
            {
                EndSession();
            }
        }

        /// <summary>
        /// Writes to the module directly through DfuProtocol without switching modes; FactoryReset
        /// calls it after switching to BlueGiga mode.
        /// </summary>
        public void SetBlueGigaProfiles(bool enableHfp, bool enableA2dp, bool enableAvr)
        {
            var dfuProtocol = new DfuProtocol(_port);
            dfuProtocol.SetProfiles(enableHfp, enableA2dp, enableAvr);
        }

        /// <summary>
        /// Same direct DfuProtocol path, for the device name and passcode.
        /// </summary>
        public void SetBlueGigaAuthentication(string deviceName, string passcode)
        {
            var dfuProtocol = new DfuProtocol(_port);
            dfuProtocol.SetAuthentication(deviceName, passcode);
        }

        /// <summary>
        /// Closes and disposes the shared port; _port is readonly, so it is never replaced
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if(_port!=null)
            {
                _port.Close();
                _port.Dispose();
            }
               
    
        }
    }
}
