namespace MELTAZA.LANLEBEX.Core.Timer
{
    /// <summary>
    /// The platform's metronome (timer) factory, registered by the app's start; no caller asks it
    /// for a timer yet.
    /// </summary>
    public interface IMetronomeFactory
    {
    }
}
