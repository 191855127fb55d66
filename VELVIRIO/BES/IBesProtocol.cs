/*
 * Command set for a BES unit; BesSession creates BesProtocol instances of it for every device
 * request. Most calls return the unit's reply string, while the mode switches, the special-mode
 * exit and raw data sending return nothing.
 */
namespace VELVIRIO.BES
{
    public interface IBesProtocol
    {
        void SwitchToBootloader();
        void SwitchToBlueGigaMode();
        string GetVersion();
        string GetStatus();
        string GetHealthInfo();
        string GetVolume();
        string SetVolume(int volume);
        string GetMicrophoneGain();
        string SetMicrophoneGain(int gain);
        string GetOutputGain();
        string SetOutputGain(int gain);
        string GetPreAmp();
        string SetPreAmp(int preamp);
        string GetCellPhoneInfo();
        string GetCallerId();
        void SwitchToPassThrough();
        void ExitSpecialMode();
        void SendRawData(byte[] data);
        string Mute();
        string Unmute();
        void SwitchDumpMode();
        string GetUnitConfiguration();
    }
}
