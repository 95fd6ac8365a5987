using System;
using System.Runtime.InteropServices;
using System.Text;
using App.Messaging;


/// <summary>
/// Some utility math operations
/// </summary>
public class CMath
{
    /// <summary>
    /// Round a double up to the next whole number
    /// </summary>
    /// <param name="Val">In: The input value</param>
    /// <returns>rounded value</returns>
    public static int RoundUp(double Val)
    {
        // Ceiling rounds towards positive infinity: 2.1 gives 3 and -2.9 gives -2.
        return (int)Math.Ceiling(Val);
    }// RoundUp()


    /// <summary>
    /// Enforce a range on a int
    /// </summary>
    /// <param name="Val">In: The input value</param>
    /// <param name="Lower">In: Lower limit, inclusive</param>
    /// <param name="Upper">In: Upper limit, inclusive</param>
    /// <returns>clipped value</returns>
    public static int EnforceRange(int Val, int Lower, int Upper)
    {
        // If Lower > Upper, values below Lower return Lower and all other values above Upper
        // return Upper.
        if (Val < Lower)
        {
            Val = Lower;
        }
        else if (Val > Upper)
        {
            Val = Upper;
        }
        return Val;
    }// EnforceRange()


    //  InRange()
    //
    /// <summary>
    /// Check if value is inclusive between a range
    /// </summary>
    /// <param name="Val">In: input value</param>
    /// <param name="Lower">In: Lower limit, inclusive</param>
    /// <param name="Upper">In: Upper limit, inclusive</param>
    /// <returns>true==val in range</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool InRange(decimal Val, decimal Lower, decimal Upper)
    {
        return Val >= Lower && Val <= Upper ? true : false;
    }// InRange()


    /// <summary>
    /// Check if value is inclusive between a range
    /// </summary>
    /// <param name="Val">In: input value</param>
    /// <param name="Lower">In: Lower limit, inclusive</param>
    /// <param name="Upper">In: Upper limit, inclusive</param>
    /// <returns>true==val in range</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool InRange(double Val, double Lower, double Upper)
    {
        // NaN in any argument makes this false.
        return Val >= Lower && Val <= Upper ? true : false;
    }// InRange()


    /// <summary>
    /// Check if value inclusive between a range
    /// </summary>
    /// <param name="Val">In: input value</param>
    /// <param name="Lower">In: Lower limit, inclusive</param>
    /// <param name="Upper">In: Upper limit, inclusive</param>
    /// <returns>true==val in range</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool InRange(long Val, long Lower, long Upper)
    {
        bool b = false;
        if (Val >= Lower && Val <= Upper)
        {
            b = true;
        }
        return b;
    }// InRange()


    /// <summary>
    /// Check if value inclusive between a range
    /// </summary>
    /// <param name="Val">In: input value</param>
    /// <param name="Lower">In: Lower limit, inclusive</param>
    /// <param name="Upper">In: Upper limit, inclusive</param>
    /// <returns>true==val in range</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool InRange(int Val, int Lower, int Upper)
    {
        bool  b = false;
        if (Val >= Lower && Val <= Upper)
        {
            b = true;
        }
        return b;
    }// InRange()


    //  IsBitSet()
    //
    /// <summary>
    /// Check if bit(s) are set
    /// </summary>
    /// <param name="Target">input Value(bits)</param>
    /// <param name="Bits">In: Mask</param>
    /// <returns>true==val has bit(s) set</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsBitSet(uint Target, uint Bits)
    {
        // True if any bit of the mask is set, not necessarily all: 0b0101 with 0b0011 is true. A
        // zero mask always gives false.
        return (Target & Bits) != 0;
    }// IsBitSet()


    /// <summary>
    /// Set one or more bits we might have otherwise cleared
    /// </summary>
    /// <param name="Val">In/Out: var being manipulated</param>
    /// <param name="Bits">In: mask of bits to be modified</param>
    /// <returns>modified val</returns>
    public static uint SetBits(uint Val, uint Bits)
    {
        return Val | Bits;
    }// SetBits()


    /// <summary>
    /// Conditionally set or clear bits based on a boolean condition.
    /// </summary>
    /// <param name="Val">In/Out: var being manipulated</param>
    /// <param name="Bits">In: mask of bits to be modified</param>
    /// <param name="Set">In: true==bits will be set, else cleared</param>
    /// <returns>modified val</returns>
    public static uint SetBits(uint Val, uint Bits, [MarshalAs(UnmanagedType.U1)] bool Set)
    {
        if (Set)
        {
            Val = SetBits(Val, Bits);
        }
        else
        {
            Val = ResetBits(Val, Bits);
        }
        return Val;
    }// SetBits()


    /// <summary>
    /// Clear the bit(s) specified by Bits
    /// </summary>
    /// <param name="Val">In/Out: Value whose bits will be clear</param>
    /// <param name="Bits">In: mask of bits to be cleared</param>
    /// <returns>modified Value</returns>
    public static uint ResetBits(uint Val, uint Bits)
    {
        return Val & (~Bits);
    }// ResetBits()

    //  BoolToInt
    //
    /// <summary>
    /// Convert a boolean to an int
    /// </summary>
    /// <param name="Flag">In: boolean to be converted</param>
    /// <returns>int representation of the bool. 0 or 1</returns>
    public static int BoolToInt([MarshalAs(UnmanagedType.U1)] bool Flag)
    {
        return Flag ? 1 : 0;
    } // BoolToInt

    //  IntToBool
    //
    /// <summary>
    /// Convert an int to a bool.
    /// Any non-zero argument is TRUE
    /// </summary>
    /// <param name="Value"></param>
    /// <returns>Value != 0</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IntToBool(int Value)
    {
        int b = (Value != 0 ? 1 : 0);
        return (b != 0);
    }// IntToBool()

    //  GetHiWord
    //
    /// <summary>
    /// Get the high word from an UINT32
    /// </summary>
    /// <param name="Value">In: uint</param>
    /// <returns>Upper(MSW) word</returns>
    public static ushort GetHiWord(uint Value)
    {
        // 0x12345678 gives 0x1234 here and 0x5678 from GetLoWord.
        return (ushort)(Value >> 16);
    }// GetHiWord()

    //  GetLoWord
    //
    /// <summary>
    /// Get the low word from an UINT32
    /// </summary>
    /// <param name="Value">In: uint</param>
    /// <returns>Lower word</returns>
    public static ushort GetLoWord(uint Value)
    {
        return (ushort)Value;
    }// GetLoWord()

    //  GetUInt32
    //
    /// <summary>
    /// Convert 4 successive bytes into a uint
    /// </summary>
    /// <param name="Arr">In: 4 byte array</param>
    /// <param name="StartIndex">In: index in Arr where 4 bytes start</param>
    /// <returns></returns>
    public static uint GetUInt32(byte[] Arr, int StartIndex)
    {
        return GetUInt32(Arr, StartIndex, 4);
    }// GetUInt32()

    //  GetUInt32
    //
    /// <summary>
    /// Convert a series of  bytes into a uint
    /// </summary>
    /// <param name="Arr">In: byte array</param>
    /// <param name="StartIndex">In: index in Arr where element start</param>
    /// <param name="Len">In: Length to convert</param>
    /// <returns>uint</returns>
    public static uint GetUInt32(byte[] Arr, int StartIndex, int Len)
    {
        uint rVal = 0;
        // Bytes are read little-endian with Arr[StartIndex] lowest: 0x78, 0x56, 0x34, 0x12 gives
        // 0x12345678. Len 0 returns 0. With Len above 4 only the 4 lowest-indexed bytes remain,
        // because higher ones are shifted out.
        for (int i = StartIndex + Len - 1; i >= StartIndex; i--)
        {
            rVal = (rVal << 8) | Arr[i];
        }
        return rVal;
    }// GetUInt32()


    //  GetUInt64
    //
    /// <summary>
    /// Convert 8 successive bytes into a ulong
    /// </summary>
    /// <param name="Arr">In: 8 byte array</param>
    /// <param name="StartIndex">StartIndex:</param>
    /// <returns></returns>
    //
    public static ulong GetUInt64(byte[] Arr, int StartIndex)
    {
        ulong rVal = 0;
        // Same little-endian order over 8 bytes.
        for (int i = StartIndex + 7; i >= StartIndex; i--)
        {
            rVal = (rVal << 8) | Arr[i];
        }

        return rVal;
    }// GetUInt64()


    /// <summary>
    /// Convert 8 successive bytes into a long
    /// </summary>
    /// <param name="Arr">In: 8 byte array</param>
    /// <param name="StartIndex">StartIndex:</param>
    /// <returns>long</returns>
    //
    public static long GetInt64(byte[] Arr, int StartIndex)
    {
        // Reinterprets the bits, so a last byte of 0x80 or more gives a negative value.
        return (long)GetUInt64(Arr, StartIndex);
    } // GetInt64()


    /// <summary>
    /// Get one of the 4 bytes from a UINT32
    /// </summary>
    /// <param name="Value">input value</param>
    /// <param name="ByteIndex">Index 0-3 for byte to retrieve</param>
    /// <returns>byte</returns>
    public static byte GetUInt32Byte(uint Value, int ByteIndex)
    {
        // C# masks uint shift counts to 5 bits, so ByteIndex 4 shifts by 0 and returns byte 0.
        return (byte)(Value >> (ByteIndex * 8));
    }// GetUInt32Byte()


    /// <summary>
    /// Get one of the 8 bytes from a ulong
    /// </summary>
    /// <param name="Value">Input value</param>
    /// <param name="ByteIndex">Index 0-7 for byte to retrieve</param>
    /// <returns>byte</returns>
    public static byte GetUInt64Byte(ulong Value, int ByteIndex)
    {
        // ulong shift counts are masked to 6 bits, so ByteIndex 8 returns byte 0.
        return (byte)(Value >> (ByteIndex * 8));
    }// GetUInt64Byte()


    public static string DumpBytes(byte[] Bfr)
    {
        return DumpBytes(Bfr, 0, Bfr.Length);
    }// DumpBytes()

    /// <summary>
    /// Return a string representing the binary data as hex chars
    /// </summary>
    /// <param name="Bfr">In: buffer containing data to be displayed</param>
    /// <param name="StartIndex">the index of the first element to dump</param>
    /// <param name="Count">number of elements to dump</param>
    /// <returns>string of text representing data</returns>
    public static string DumpBytes(byte[] Bfr, int StartIndex, int Count)
    {
        if (Bfr == null)
            throw new LicenseException(11302, "CMath::DumpBytes(): null ptr");

        int i = 0;

        var sb = new StringBuilder("", 256);

        // A Count of 0 or less gives an empty string. Otherwise bytes come out as upper-case hex
        // pairs separated by spaces, e.g. "0A FF".
        if (Count > 0)
        {
            while (i < Bfr.Length)
            {
                if (i > 0)
                    sb.Append(" ");

                sb.AppendFormat("{0}", Bfr[i + StartIndex].ToString("X2"));

                i++;
                if (i >= Count)
                    break;
            } // end loop
        }
        return sb.ToString();
    }// DumpBytes()

}// class CMath
