namespace MELTAZA.LANLEBEX.Core.Timer
{
    /// <summary>
    /// The platform's metronome (timer) factory, registered by the app's start; it declares no
    /// members, and no caller asks it for a timer.
    /// </summary>
    public interface IMetronomeFactory
    {
    }
}
