/*
 * Carries one CaptureMessage to LineRead handlers, exposed through the read-only Message property.
 */
using System;
namespace VELVIRIO.BES
{
    public class CaptureReaderEventArgs : EventArgs
    {
        private readonly CaptureMessage _message;
		
        public CaptureReaderEventArgs(CaptureMessage message)
        {
            _message = message;
        }

        public CaptureMessage Message { get { return _message; } }
    }
}
