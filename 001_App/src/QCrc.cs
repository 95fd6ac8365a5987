using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;


public class QCrc : object
{
    /// <summary>
    /// Bit positions, counted from the top bit, that make up the polynomial
    /// </summary>
    protected static byte[] polynomialExponents;

    protected static uint polynomial = 0;

    // for CRC32 implementation
    protected static uint[] crcTable;


    /// <summary>
    /// A number that best typifies an input string, used to determine if
    /// something has been modified. A different number or signature is
    /// generated when the input string is modified.
    /// </summary>
    protected uint crcValue;


    /// <summary>
    /// The length of the data pointed to by this Crc. The two numbers
    /// together reasonably assure us something size and content related
    /// has been modified.
    /// </summary>
    protected Int64 dataLength;


    /// <summary>
    /// Calculation method
    /// </summary>
    protected CrcMethodT method;


    /// <summary>
    /// Build the polynomial and the lookup table.
    /// </summary>
    static QCrc()
    {
        // A critical aspect of CRC uses an interesting polynomial value. 
        // This table contains the bits that must be set to create the
        // value.
        byte[] poly_Bits = new byte[] 
        { 
            0, 1, 2, 4, 5, 7, 8, 10, 11, 12, 16, 22, 23, 26
        };
        polynomialExponents = poly_Bits;

        polynomial = 0;


        // Generate the crcTable used by the CRC32 algorithm
        //
        crcTable = new uint[256];
        InitializeTable();
    }// static c'tor

    protected static uint GetTableEntry(byte b)
    {
        return crcTable[b];
    }// GetTableEntry()

    /// <summary>
    /// generates the crc32 using the standard crc32 algorithm
    /// </summary>
    /// <param name="pStr"></param>
    /// <returns></returns>
    public static uint CRC32(string pStr)
    {
        // string typically means ASCII characters
        byte[] data_Bytes = Encoding.ASCII.GetBytes(pStr);

        return CRC32(data_Bytes);
    }// CRC32()


    /// <summary>
    /// CRC32 with standard polynomial which computes the CRC 32 
    /// for a range of data bytes.
    /// </summary>
    /// <param name="ptr"> Source data of the block of memory to be checked</param>
    /// <param name="StartIndex"> index of the first element</param>
    /// <param name="Length"> number of bytes in the block of memory to checked</param>
    unsafe public static uint CRC32(byte* ptr, int StartIndex, int Length)
    {
        int i;
        uint crc = uint.MaxValue; // initial contents of LFBS

        for (i = StartIndex; i < StartIndex + Length; i++)
        {
            /*
             * Step one, extract the Least significant 8 bits of the CRC register 
             * and XOR them with the data we're pointing to
            */
            crc = (GetTableEntry((byte)(*(ptr + i) ^ crc))) // byte value at index XOR crc = new value
                 ^ (crc >> 8);       // plus old CRC, 32-bit
        }

        return (~crc);

    }// CRC32()


    public static uint CRC32(byte[] Bfr, int StartIndex, int Length)
    {
        int i;
        uint crc = uint.MaxValue; // initial contents of LFBS

        for (i = StartIndex; i < StartIndex + Length; i++)
        {
            /*
             * Step one, extract the Least significant 8 bits of the CRC register 
             * and XOR them with the data we're pointing to
            */
            crc = (crcTable[Bfr[i] ^ (byte)(crc)]) // byte value at index XOR crc = new value
                 ^ (crc >> 8);       // plus old CRC, 32-bit
        }
        return crc = (~crc);


    }// CRC32()

    public static uint CRC32(byte[] Bfr)
    {
        return CRC32(Bfr, 0, Bfr.Length);
    }// CRC32()


    public static string DumpCrc(uint c)
    {
        return string.Format("0x{0}", c.ToString("X8"));
    }// DumpCrc()


    private static uint Poly(byte b)
    {
        uint shiftRegister = (uint)(b);

        /*
         * generate the CRC by feeding each data value into the 
         * shift register 1 time for each bit in the data value
        */
        byte n = 8;
        do
        {
            // if the LSB of the shift register is set
            if ((shiftRegister & 1) != 0)
            {
                shiftRegister = (shiftRegister >> 1) ^ polynomial;
            }
            else
            {
                shiftRegister = (shiftRegister >> 1);
            }

        } while ((--n) > 0);

        return shiftRegister;
    }// Poly()


    protected static void InitializeTable()
    {
        polynomial = 0;
        int i = 0;
        for (i = 0; i < polynomialExponents.Length; ++i)
        {
            polynomial = polynomial | ((uint)(1) << (31 - polynomialExponents[i]));
        }
        for (i = 0; i < 256; i++)
        {
            crcTable[i] = Poly((byte)(i));
        }
    }// InitializeTable()


    // ++CLASS

    /// <summary>
    /// Ctor which initializes by scanning the memory
    /// </summary>
    public QCrc(byte[] Bfr)
    {
        ResetState();
        UpdateCRC32(Bfr);
    }

    public QCrc()
    {
        ResetState();
        method = QCrc.CrcMethodT.CMT_Default;
    }

    public string Dump()
    {
        var sb = new StringBuilder("", 256);

        sb.Append("QCrc");
        sb.AppendFormat(" {0}", DumpCrc(Crc));
        Int64 t = Length;
        sb.AppendFormat(" Len:{0}", t.ToString("N0"));

        return sb.ToString();
    }// Dump()


    //  UpdateCRC32
    //
    /// <summary>
    /// Feed a range of bytes into the running CRC
    /// </summary>
    /// <param name="Bfr"></param>
    /// <param name="StartIndex"></param>
    /// <param name="Length"></param>
    public void UpdateCRC32(byte[] Bfr, int StartIndex, int Length)
    {
        dataLength = dataLength + Length;

        for (int i = StartIndex; i < StartIndex + Length; ++i)
        {
            crcValue = crcTable[Bfr[i] ^ (byte)(crcValue)]
                ^ (crcValue >> 8);
        }
    }// UpdateCRC32()

    public void UpdateCRC32(byte[] Bfr)
    {
        UpdateCRC32(Bfr, 0, Bfr.Length);
    }// UpdateCRC32()


    /// <summary>
    /// Set my members to the values of the members of another instance of QCrc
    /// </summary>
    /// <param name="pOther"></param>
    public void Set(QCrc pOther)
    {
        this.crcValue = pOther.crcValue;
        this.dataLength = pOther.dataLength;
        this.method = pOther.method;
    }// Set()


    public void Clear()
    {
        ResetState();
    }// Clear()

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Equals(QCrc pOther)
    {
        return Crc == pOther.Crc
            && Length == pOther.Length;
    }// Equals()


    protected void ResetState()
    {
        method = QCrc.CrcMethodT.CMT_nCrcMethods;
        crcValue = 0;
        this.crcValue = ~(this.crcValue);
        dataLength = 0;
    }// ResetState()


    //  Method
    //
    /// <summary>
    /// How the register value is reported by Crc
    /// </summary>
    public CrcMethodT Method { set { this.method = value; } }


    //  Crc
    //
    /// <summary>
    /// A number that best typifies an input string, used to determine if
    /// something has been modified. A different number or signature is
    /// generated when the input string is modified.
    /// </summary>
    public uint Crc
    {
        get
        {
            return (method == CrcMethodT.CMT_Default ? crcValue : ~crcValue);
        }
        set { crcValue = (method == CrcMethodT.CMT_Default ? value : ~value); }

    }// Crc


    //  Length
    //
    /// <summary>
    /// The length of the data pointed to by this Crc. The two numbers
    /// together reasonably assure us something size and content related
    /// has been modified.
    /// </summary>
    public Int64 Length { get { return dataLength; } }

    // --CLASS


    /// <summary>
    /// Document the Method in use for generating a Checksum
    /// </summary>
    public enum CrcMethodT : int
    {
        CMT_nCrcMethods = 2,

        CMT_Default = 1,
        CMT_Inverted = 2,
        CMT_Uninverted = 1,

        CMT_Invalid = 0,
    }// QCrc::CrcMethodT

};// class QCrc
