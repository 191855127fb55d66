/*
 * Enumerations for the unit's buttons, LED colours, bus protocol types and operating states, each
 * starting at zero with None or Reset.
 */
namespace VELVIRIO.BES
{
    public enum BesButton
    {
        None =0,
        White =1,
        Blue=2,
        Red=3
    }

    public enum BesLed
    {
        None =0,
        Green=1,
        Red=2
    }

    public enum BesProtocolType
    {
        None=0,
        Class2=1,
        Gmlan11=2,
        Gmlan29=3
    }
    /// <summary>
    /// Values after Reset take consecutive numbers, so Sleep is 1 and Pairing is 13.
    /// </summary>
    public enum BesState
    {
        Reset = 0,
        Sleep,
        Standby,
        Linking,
        Linked,
        Volume,
        VoiceDial,
        Redial,
        Ringing,
        OnCall,
        Muted,
        OnHold,
        Test,
        Pairing
    }
}
