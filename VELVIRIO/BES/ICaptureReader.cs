/*
 * Source of capture lines, delivered as LineRead events between Start and Stop.
 */
using System;
namespace VELVIRIO.BES
{
    public interface ICaptureReader
    {
        event EventHandler<CaptureReaderEventArgs> LineRead;
        bool Start();
        void Stop();
    }
}
