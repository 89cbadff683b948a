/*
 * Validates an unlock PIN against a user name and app code, returning the priority 0 to 15 that
 * the PIN encodes or a rejection. Six-character PINs go through GetPWCode and GenPW, which compare
 * a 16-bit checksum. Seven-character PINs go through CheckNewULP, which rebuilds six expected
 * characters. Both schemes store each character shifted up by 18 code points, and the helpers
 * report failure as bytes above 15.
 */
using System;
using System.Text;
using Security.Data;

namespace MELTAZA.LANLEBEX.Security
{
    public class UnlockPinService : IUnlockPinService
    {
        /// <summary>
        /// This method checks if an unlock pin entered by a user is valid.
        /// </summary>
        public UnlockPinResult CheckUnlockPin(string appCode, string userName, string unlockPin)
        {
            // ToCharArray below would throw on null.
            if (unlockPin == null)
            {
                return UnlockPinResult.WrongFormat;
            }

            byte strMsg = 200;
            var p = unlockPin.ToCharArray();

            if (p.Length == 6)
            {
                // The '+' (code 43) is dropped again by GetNewUserCode.
                var code = GetPWCode(userName + "+" + appCode);
                strMsg = GenPW(p, code, 0);                
            }
            else if (p.Length == 7)
            {
                strMsg = CheckNewULP(appCode, userName, p);
            }
            else
            {                
                return UnlockPinResult.WrongFormat;
            }

            // Helper failure codes (129 to 134, 200 to 202) all exceed 15 and become WrongPin.
            if (strMsg <= (byte) UnlockPinResult.Priority15)
            {
                return (UnlockPinResult)strMsg;
            }
            
            return UnlockPinResult.WrongPin;
        }

        /// <summary>
        /// Packs characters with codes 48 to 127 to the front of the array and hashes only that
        /// prefix.
        /// </summary>
        uint GetNewUserCode(string s)
        {
            var buf = s.ToCharArray();
            int i, length = buf.Length;
            var a = 0;

            for (i = 0; i < length; i++)
            {
                if (buf[i] > 47 && buf[i] < 128)
                {
                    buf[a] = buf[i];
                    a++;
                }
            }
            return GetCodeX(buf, a);
        }

        /// <summary>
        /// Sums runs of n/4 + 1 characters with weights 1, 4, 9, ... and stores each sum mod 255 in
        /// v; at most three full runs fit, and the remainder goes to v[3]. For n = 8, characters
        /// 0-2 fill v[0], 3-5 fill v[1], 6-7 fill v[3], and v[2] stays 0.
        /// </summary>
        uint GetCodeX(char[] buf, long n)
        {
            var a = n / 4L;

            if (a < 1)
                return 0;

            long d, c, i;
            var v = new byte[4];

            a = 0;
            a = n / 4;
            d = 0;
            c = 0;
            byte w = 0;

            for (i = 0; i < n; i++)
            {
                c++;
                // Codes above the backslash (92) lose 32, so 'a' weighs the same as 'A'.
                if (buf[i] > '\\')
                    d = d + (buf[i] - 32) * c * c;
                else
                    d = d + buf[i] * c * c;

                if (c > a)
                {
                    c = 0;
                    v[w++] = (byte)(d % 255);
                    d = 0;
                }
            }

            v[3] = (byte)(d % 255);
            return BitConverter.ToUInt32(v, 0);
        }

        /// <summary>
        /// ANDs the low and high 16-bit halves of the user code.
        /// </summary>
        ushort GetPWCode(string s)
        {
            var code = GetNewUserCode(s);
            
            ushort a = (ushort)code;
            ushort b = (ushort)(code >> 16);
            ushort c = (ushort)(a & b);
            return c;
        }

        /// <summary>
        /// Shifts each character down by 18 (plus c when nonzero) and requires lowercase hex. The
        /// first two bytes are compared with CODE, and the third byte's low nibble is the priority.
        /// Returns 200 for a bad character and 201 for a mismatch.
        /// </summary>
        byte GenPW(char[] pin, ushort CODE, sbyte c)
        {
            var str = new char[8];
            var i = 0;

            for (i = 0; i < pin.Length; i++)
            {
                if (c != 0)
                {
                    // For example, 'B' (66) becomes '0' (48).
                    str[i] = (char)(pin[i] - 18 + c);
                }
                else
                {
                    str[i] = (char)(pin[i] - 18);
                }

                if ((str[i] >= (char)48 && str[i] <= (char)57) || (str[i] >= (char)97 && str[i] <= (char)102))
                {
                }
                else
                    return 200;
            }

            var s1 = new string(str, 0, 2);
            var s2 = new string(str, 2, 2);
            var s3 = new string(str, 4, 2);
            var val = new byte[3];

            val[0] = Convert.ToByte(s1, 16);
            val[1] = Convert.ToByte(s2, 16);
            val[2] = Convert.ToByte(s3, 16);

            var c1 = (byte)(val[2] & 0xF0);
            var c2 = (byte)(val[2] & 0x0F);

            if (c2 <= 15)
            {
                // The first two bytes are read in the platform's byte order.
                var temp = BitConverter.ToUInt16(val, 0);

                if (temp == CODE)
                {
                    return c2;
                }

                return 201;
            }

            return 202;
        }
        /// <summary>
        /// The last character, shifted down by 18, is a hex digit giving the priority, and the
        /// first six characters must match the code rebuilt for it. Returns 202 when that character
        /// gives no value up to 15, else 128 plus the mismatch count.
        /// </summary>
        byte CheckNewULP(string appCode, string strUser, char[] p)
        {
            byte result = 255;
            var t = p[6] - 18;

            if (t >= 'A' && t <= 'F')
                result = (byte)(t - 'A' + 10);
            else if (t >= 'a' && t <= 'f')
                result = (byte)(t - 'a' + 10);
            else if (t >= '0')
                result = (byte)(t - '0');

            if (result <= 15)
            {
                byte v = 0;
                byte err = 0;
                // ac is 0 unless the app code is exactly four UTF-8 bytes.
                var ac = GenAC(Encoding.UTF8.GetBytes(appCode));
                var s = GenUserCode(strUser, result, ac, ref v);
                var s1 = AC2Str(ac);
                // Four user-code characters plus two app-code characters give the six expected
                // ones.
                var buf = (s + s1).ToCharArray();
                for (int i = 0; i < p.Length; i++)
                {
                    if (i < 6)
                    {
                        buf[i] = (char)(buf[i] + 18);
                        if (p[i] != buf[i])
                        {
                            err++;
                        }
                    }
                }
                if (err == 0)
                {
                    return result;
                }
                return (byte)(128 + err);
            }
            return 202;
        }

        string AC2Str(long ac)
        {
            var av = string.Format("{0:x2}", ac);
            return av;
        }

        /// <summary>
        /// Packs the low nibbles of both Str2Long sums into one byte; for bytes b0..b3, a = b1 +
        /// 4b2 + 9b3 and b = b0 + 4b1 + 9b2 + 16b3.
        /// </summary>
        byte GenAC(byte[] c)                                                
        {
            if (c.Length == 4)
            {
                long a, b;
                a = b = 0;
                Str2Long(true, c, ref a, ref b);
                a &= 15;
                b &= 15;
                return (byte)(a * 16 + b);
            }
            return 0;
        }

        string GenUserCode(string strUser, byte priority, byte ac, ref byte c)
        {
            long a, b, temp = 0;
            a = b = 0;

            Str2Long(false, Encoding.UTF8.GetBytes(strUser), ref a, ref b);

            // c falls in 2 to 5; it divides both sums and picks lowercase hex when even, uppercase
            // when odd.
            temp = (priority + ac + a + b) % 4;
            c = (byte)(temp + 2);
            a /= c;
            b /= c;
            a &= 0xff;
            b &= 0xff;

            if (c % 2 == 0)
            {
                return string.Format("{0:x2}{1:x2}", a, b);
            }
            else
            {
                return string.Format("{0:X2}{1:X2}", a, b);
            }
        }

        /// <summary>
        /// Sums bytes forward into a with weights 0, 1, 4, 9, ..., then backward into b with
        /// weights from the square of the counted total down to 1. With bb false, only bytes in the
        /// ranges below count. Empty input returns 0 and leaves a and b untouched.
        /// </summary>
        byte Str2Long(bool bb, byte[] buf, ref long a, ref long b)
        {
            var inlen = buf.Length;
            if (inlen > 0)
            {
                a = b = 0;
                var i = 0;
                var j = 0;

                if (inlen > 0)
                {
                    for (i = 0; i < inlen; i++)
                    {
                        if ((!bb) && (((buf[i] >= 48) && (buf[i] < 57)) || ((buf[i] >= 97) && (buf[i] < 122)) || ((buf[i] >= 65) && (buf[i] < 90))) || (bb))
                        {
                            a = a + j * j * buf[i];
                            j++;
                        }

                    }
                    for (i = inlen - 1; i >= 0; i--)
                    {
                        if ((!bb) && (((buf[i] >= 48) && (buf[i] < 57)) || ((buf[i] >= 97) && (buf[i] < 122)) || ((buf[i] >= 65) && (buf[i] < 90))) || (bb))
                        {
                            b = b + j * j * buf[i];
                            j--;
                        }
                    }
                    return 2;
                }
            }
            return 0;
        }
        /// <summary>
        /// Uses the same filtered sums as Str2Long. p = 3 yields three hex digits, p = 2 yields
        /// two, and any other value yields four. Null or empty input gives null.
        /// </summary>
        string GenCode(string s, byte p)
        {
            if (s == null)
                return null;
            var buf = Encoding.UTF8.GetBytes(s);
            int i, inlen;
            int j;
            inlen = buf.Length;
            long a, b;
            a = b = 0;
            j = 0;
            if (inlen > 0)
            {
                for (i = 0; i < inlen; i++)
                {
                    if (((buf[i] >= 48) && (buf[i] < 57)) || ((buf[i] >= 97) && (buf[i] < 122)) || ((buf[i] >= 65) && (buf[i] < 90)))
                    {
                        a = a + j * j * buf[i];
                        j++;
                    }
                }
                for (i = inlen - 1; i >= 0; i--)
                {
                    if (((buf[i] >= 48) && (buf[i] < 57)) || ((buf[i] >= 97) && (buf[i] < 122)) || ((buf[i] >= 65) && (buf[i] < 90)))
                    {
                        b = b + j * j * buf[i];
                        j--;
                    }
                }
                if (p == 3)
                {
                    return string.Format("{0:x2}{1:x1}", a & 0xff, b & 0x0f);
                }
                else if (p == 2)
                {
                    return string.Format("{0:x1}{1:x1}", a & 0x0f, b & 0x0f);
                }
                else
                {
                    return string.Format("{0:x2}{1:x2}", a & 0xff, b & 0xff);
                }
            }
            return null;
        }
    }
}
