using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Text;

/// <summary>
/// Generate a unique number that can be used to determining 
/// if a block of memory has changed.
/// </summary>
public class QChecksum
{

    /// <summary>
    /// A number that best typifies an input string, used to determine if 
    /// something has been modified. A different number or signature is 
    /// generated when the input string is modified.
    /// </summary>
    protected uint checksumValue;


    /// <summary>
    /// The length of the data pointed to by this Checksum. The two numbers 
    /// together reasonably assure us something size and content related 
    /// has been modified.
    /// </summary>
    protected Int64 dataLength;


    /// <summary>
    /// Convert the contents of a byte array to a checksum
    /// </summary>
    /// <param name="Bfr">In: Text to make the Checksum of</param>
    /// <param name="StartIndex">index into Bfr</param>
    /// <param name="Length">number of bytes to add up</param>
    /// <returns>uint checksum</returns>
    public static uint GetChecksum(byte[] Bfr, int StartIndex, int Length)
    {
        // A plain byte sum. Byte order does not change it, and it wraps only past 2^32, after more
        // than 16.8 million bytes of 0xFF.
        uint Sum = 0;
        for (int i = StartIndex; i < Length + StartIndex; i++)
        {
            Sum = Bfr[i] + Sum;
        }
        return Sum;
    }// GetChecksum()

    public static uint GetChecksum(byte[] Bfr)
    {
        return GetChecksum(Bfr, 0, Bfr.Length);
    }// GetChecksum()


    public static string DumpChecksum(uint c)
    {
        // 255 gives "0x000000FF".
        return string.Format("0x{0}", c.ToString("X8"));
    }// DumpChecksum()

    public QChecksum(byte[] Bfr)
    {
        ResetState();

        this.checksumValue = QChecksum.GetChecksum(Bfr);
        this.dataLength = Bfr.Length;
    }// c'tor

    public QChecksum()
    {
        ResetState();
    }// c'tor

    public string Dump()
    {
        var sb = new StringBuilder("", 256);

        sb.Append("QChecksum");
        sb.AppendFormat(" {0}", DumpChecksum(this.checksumValue));
        // N0 groups digits with the current culture's separator.
        sb.AppendFormat(" Len:{0}", this.dataLength.ToString("N0"));

        return sb.ToString();
    }// Dump()

    /// <summary>
    /// Set my members to the values of the members of another instance of QChecksum
    /// </summary>
    /// <param name="pOther"></param>
    public void Set(QChecksum pOther)
    {
        checksumValue = pOther.checksumValue;
        dataLength = pOther.dataLength;
    }// Set()


    public void Clear()
    {
        ResetState();
    }// Clear()

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Equals(QChecksum pOther)
    {
        // Sum and length must both match, so equal sums over different lengths compare unequal.
        return checksumValue == pOther.checksumValue
            && dataLength == pOther.dataLength;
    }// Equals()


    protected void ResetState()
    {
        checksumValue = 0;
        dataLength = 0;
    }// ResetState()


    //  Checksum
    //
    /// <summary>
    /// A number that best typifies an input string, used to determine if 
    /// something has been modified. A different number or signature is 
    /// generated when the input string is modified.
    /// </summary>
    public uint Checksum
    {
        get { return checksumValue; }
        set { checksumValue = value; }

    }// Checksum


    //  Length
    //
    /// <summary>
    /// The length of the data pointed to by this Checksum. The two numbers 
    /// together reasonably assure us something size and content related 
    /// has been modified.
    /// </summary>
    public Int64 Length { get { return dataLength; } }

}// class QChecksum
