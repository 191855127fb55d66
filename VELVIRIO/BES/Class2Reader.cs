/*
 * Reads bytes from a serial port on a background thread and rebuilds Class 2 lines from them. Each
 * byte is kept as hex text until a 0x0D byte ends the line, which
 * CaptureMessageFactory.CreateClass2Message then parses before it is raised through LineRead.
 * Start opens the port and starts the thread, and Stop clears the flag the loop checks and closes
 * the port. LineRead handlers run on the reader thread, not the caller's.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Serial.Common;

namespace VELVIRIO.BES
{
    public class Class2Reader : ICaptureReader
    {
        /// <summary>
        /// Hex text that ReadFakeData walks two characters at a time, treating each pair as one
        /// byte from the port.
        /// </summary>
        private const string DATA = "08FFA603E50DE8FF6003980DE8FF9A03B80D8883100ADAB7810D08FFA4037D0DE8FF4003ED0D8825280700180DE8FF38039C0DE8FFA803E10DE8FF5803030DE8FFA003BB0DE8FF4203750D8883100ADAB7810DE8FFA203230D8825280700180DE8FFA3036F0DE8FFA103F70D08FFC003CF0DE8FF8103820DE8FF4103A10D8883100ADAB7810DE8FF1003B30DE8FF2803280DE8FF8003CE0D8825280700180D8883100ADAB7810D08FF9703680D8825280700180DE8FFB0030F0DE8FF6003980D08FFA603E50DE8FF9A03B80D8883100ADAB7810D08FFA4037D0DE8FF4003ED0DE8FF38039C0D8825280700180DE8FFA803E10DE8FF5803030D";
        private readonly SerialPortWrapper _port;
        private bool _inProgress;
        private Thread _readThread;

        #region ICaptureReader Members

        public event EventHandler<CaptureReaderEventArgs> LineRead;

        public Class2Reader(SerialConfiguration serialConfiguration)
        {
            // The port is only fetched here; Start opens it.
            _port = serialConfiguration.GetPort();
        }
        
        public bool Start()
        {
            try
            {
                _port.Open();
                // Dropping buffered bytes keeps leftovers from before Start out of the first line.
                _port.DiscardInBuffer();
                _port.DiscardOutBuffer();

                _inProgress = true;
                _readThread = new Thread(ReadData);
                // A background thread will not keep the process alive if Stop is never called.
                _readThread.IsBackground = true;
                _readThread.Start();
                return true;
            }
            catch (IOException)
            {
                // Open failures go to the caller, and _inProgress stays false because it is set
                // only after the port opens.
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
        }

        public void Stop()
        {
            _inProgress = false;
            _port.Close();
        }

        #endregion

        /// <summary>
        /// Runs on the background thread until Stop clears _inProgress, or until the port fails or
        /// its stream ends (the line is gone). Each byte becomes two-digit uppercase hex joined by
        /// spaces, so 0x08 0xFF gives "08 FF".
        /// </summary>
        private void ReadData()
        {
            StringBuilder sb = new StringBuilder();

            while (_inProgress)
            {
                int data;
                try
                {
                    data = _port.ReadByte();
                    if (data < 0)
                        return;
                    // 0x0D marks the line end and is not added to the text.
                    if (data != 0x0D)
                    {
                        if (sb.Length != 0)
                            sb.Append(" ");
                        sb.Append(data.ToString("X2"));
                        continue;
                    }
                }
                catch (IOException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                catch (TimeoutException)
                {
                    // A timeout keeps the partial line and tries again.
                    continue;
                }

                // Copying the delegate first means an unsubscribe after the null check cannot
                // leave it null.
                EventHandler<CaptureReaderEventArgs> handler = LineRead;
                if (handler != null)
                {
                    // A 0x0D with nothing before it still raises an event, with a message built
                    // from an empty string.
                    handler(null, new CaptureReaderEventArgs(CaptureMessageFactory.CreateClass2Message(sb.ToString())));
                }

                sb.Remove(0, sb.Length);
            }
        }

        private void ReadFakeData()
        {
            int idx = 0;
            StringBuilder sb = new StringBuilder();
            while (_inProgress)
            {
                string d = DATA.Substring(idx, 2);
                // Wraps back to the start of DATA after the last pair.
                idx = (idx + 2)%DATA.Length;
                int data = Convert.ToInt32(d, 16);
                // Sleeps 10 ms per byte to pace the replay.
                Thread.Sleep(10);
                if (data != 0x0D)
                {
                    if (sb.Length != 0)
                        sb.Append(" ");
                    sb.Append(data.ToString("X2"));
                }
                else
                {
                    EventHandler<CaptureReaderEventArgs> handler = LineRead;
                    if (handler != null)
                    {
                        handler(null, new CaptureReaderEventArgs(CaptureMessageFactory.CreateClass2Message(sb.ToString())));
                    }

                    sb.Remove(0, sb.Length);
                }
            }
        }
    }
}
