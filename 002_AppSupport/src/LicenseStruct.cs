/*
 * Serializable record of license fields, held as plain public fields with no behavior; the serial
 * number is stored in two parts, a 16-bit lower field and an 8-bit upper field.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

/////////////////////////////////////////////////////////////////////////////////
// LicenseStruct
//
#region License Class
[Serializable]
public class LicenseStruct
{
	public UInt16		SerialNumberLower;
	public Byte			SerialNumberUpper;
	public UInt16		VersionMin;
	public UInt16		VersionMax;
	public Byte			ProductNameCode;
	public Byte			EditionCode;
	public UInt16		LicenseDuration;
	public UInt16		nLicenses;
	public UInt16		CRC;
}
#endregion License Class
