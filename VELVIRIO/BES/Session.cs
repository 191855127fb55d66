/*
 * Callback types through which BesSession reports progress percentages and a final success flag
 * with message.
 */
using System;
namespace VELVIRIO.BES
{
    public delegate void Progress(int percentCompleted, string statusMsg);
    public delegate void Completed(bool success, string message);
}
