/*
 * Wraps a DateTime for serialization and exposes it as text in a fixed default format through
 * Value, while DT and SQLString are excluded from XML. Static helpers format dates with the
 * invariant culture, test elapsed times, convert TimeSpans to seconds and build the current
 * time-zone name. Parse and format failures are reported by constructing MyAppException objects
 * rather than throwing them from Value.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

using QUtils;
using AppSupport;

#region public class QDateTime
[Serializable]
public class QDateTime
{
	// static members
	[XmlIgnore] public static string m_pSQLDateFmtStr = StringTable.DecodeText10628Len38();
	/// <summary>
	/// Dates before 1 January 1980 fail IsValidFileTimestamp.
	/// </summary>
	public static DateTime m_MinFileTimestamp = new DateTime( 1980, 1, 1 );

	// in-use members and external interface
	protected static String		dateFormat = StringTable.DecodeText10628Len38();
	protected static String		dateOnlyFormat = StringTable.DecodeText1708Len16();
	[XmlIgnore] public static String	DfltDateFormatStr { get { return dateFormat; } }
	[XmlIgnore] public static String	DateOnlyFormatStr { get { return dateOnlyFormat; } }

	protected DateTime		dateTime;

	public string ToDfltString(){ return dateTime.ToString( DfltDateFormatStr, DateTimeFormatInfo.InvariantInfo ); }
	public static string ToDfltString( DateTime dt ){ return dt.ToString( DfltDateFormatStr, DateTimeFormatInfo.InvariantInfo ); }
	public static string ToSQLString( DateTime dt ) { return dt.ToString( m_pSQLDateFmtStr, DateTimeFormatInfo.InvariantInfo ); }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool Elapsed( DateTime NextTime, DateTime LastTime )
    {
        // True only when NextTime is not before LastTime and the local clock is already past
        // NextTime. With LastTime 10:00, NextTime 10:05 and now 10:06 it returns true; at exactly
        // 10:05 it returns false.
        if ( NextTime >= LastTime )
        {
            DateTime t = DateTime.Now;
            if ( t > NextTime )
                return true;
        }
        return false;
    }

	/// <summary>
	/// Compares to Min time.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsValidTime( DateTime dt ) { return dt != DateTime.MinValue; }

	/// <summary>
	/// Ticks are divided by 10,000,000 per second, keeping fractions: 15,000,000 ticks gives 1.5.
	/// </summary>
	public static double TimeSpanSeconds( TimeSpan ts ) { return (double)ts.Ticks / (double)TimeSpan.TicksPerSecond; }


	public static string GetTimeZoneName( [MarshalAs(UnmanagedType.U1)] bool AbbrevName )
	{
		string		rstr;
		TimeZone	t = TimeZone.CurrentTimeZone;
		DateTime	rT = DateTime.Now;

		// Picks the daylight or standard name according to whether the current moment falls in
		// daylight saving time.
		if ( t.IsDaylightSavingTime(rT) )
			rstr = t.DaylightName;
		else
			rstr = t.StandardName;

		if ( AbbrevName )
			rstr = GetAbbrevTimeZoneName( rstr );

		Logger.Trace( Logger.LogFile, QTraceLevel.Verbose, String.Format( StringTable.DecodeText6628Len66(), rstr ) );
		return rstr;
	}

	public static string GetAbbrevTimeZoneName( string pTimeZoneName )
	{
		int			i;

		char[]		CharsToSplitOn = new Char[1];
		CharsToSplitOn[0] = ' ';
		// Takes the first character of each space-separated word and skips empty pieces from
		// repeated spaces, so "Pacific Standard Time" gives "PST". A null name throws.
		string[]	sSplits = pTimeZoneName.Split(CharsToSplitOn);

		StringBuilder rsb = new StringBuilder(8);
		for ( i = 0; i < sSplits.Length; i++ )
		{
			if ( sSplits[i].Length > 0 )
				rsb.Append( sSplits[i][0] );
		}

		return rsb.ToString();
	}

	public QDateTime( System.DateTime Dt ) { dateTime = Dt; }
	/// <summary>
	/// Starts at DateTime.MinValue, which IsValidTime reports as not valid.
	/// </summary>
	public QDateTime() { dateTime = DateTime.MinValue; }

	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsValidFileTimestamp() { return dateTime >= m_MinFileTimestamp; }


	public string Value
	{
		get
		{
			string	ret=String.Empty;
			try
			{
				ret = dateTime.ToString( DfltDateFormatStr, DateTimeFormatInfo.InvariantInfo );
			}
			catch( System.FormatException e )
			{
				new MyAppException(3021, String.Format(StringTable.DecodeText12616Len88(), e.Message));
			}
			return ret;
		}

		set
		{
			try
			{
				// Null or unparseable text leaves the stored date unchanged.
				if ( value == null )
					return;
				DateTime t = DateTime.ParseExact( value, DfltDateFormatStr, DateTimeFormatInfo.InvariantInfo );
				dateTime = t;
			}
			catch( System.FormatException e )
			{
				new MyAppException(3021, String.Format(StringTable.DecodeText3224Len88(), e.Message));
			}
			catch( System.ArgumentNullException e )
			{
				new MyAppException(3021, String.Format(StringTable.DecodeText3224Len88(), e.Message));
			}
		}
	}

	[XmlIgnore] public string SQLString { get { return ToSQLString(dateTime); } }
	[XmlIgnore] public DateTime DT { get { return dateTime; } set { dateTime = value; } }
}
#endregion // QDateTime
