/*
 * Unlock check outcomes: 0 to 15 are the priority an accepted PIN carries, and 16 and 17 are
 * rejections; UnlockPinService casts bytes up to 15 directly into this enum.
 */
namespace Security.Data
{
    public enum UnlockPinResult
    {
        Priority0 = 0,

        Priority1 = 1,

        Priority2 = 2,

        Priority3 = 3,

        Priority4 = 4,

        Priority5 = 5,

        Priority6= 6,

        Priority7 = 7,

        Priority8 = 8,

        Priority9 = 9,

        Priority10 = 10,

        Priority11 = 11,

        Priority12 = 12,

        Priority13 = 13,

        Priority14 = 14,

        Priority15 = 15,

        WrongPin = 16,

        WrongFormat = 17
    }
}
