using MELTAZA.LANLEBEX.Core.Timer;

namespace MELTAZA.LANLEBEX.Core.Droid.Timer
{
    /// <summary>
    /// The Android metronome factory the app's start registers.
    /// </summary>
    public class OBMetronomeFactory : IMetronomeFactory
    {
    }
}
