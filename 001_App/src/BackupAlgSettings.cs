/*
 * Holds the backup algorithm settings and turns each enum field into a string property for XML
 * serialization, while the properties marked XmlIgnore expose the raw enum values. Backup and
 * versioning methods are stored as names, matched without regard to case. The transmit method is
 * stored as hex text of its flag bits. An unknown name trips a debug assertion and falls back to a
 * fixed value.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using App.Messaging;

[Serializable]
public class BackupAlgSettings
{
	public BackupAlgSettings()
	{
		ForceUpdate = false;
		nRetries = 4;
		// 60000 ms is 60 seconds between retries.
		RetryPeriodMsec = 60000;

		backupMethod = BackupMethod.OldestFirst;
		versioningMethod = VersioningMethods.VMT_None;
		maxVersions = FileVersionArchive.DefaultMaxVersions;
		transmitMethod = TransmitMethodT.TMT_None;
	}

	public bool ForceUpdate;
	public int nRetries;
	public int RetryPeriodMsec;

	[return: MarshalAs(UnmanagedType.I1)]
	public bool Equals(BackupAlgSettings pOther)
	{
		// Only ForceUpdate is compared; retries, period, methods and version count do not take
		// part.
		bool isEqual = (ForceUpdate == pOther.ForceUpdate) ? true : false;
		return isEqual;
	}

	public string BackupAlgMethod
	{
		set
		{
			if (String.Compare(value, "None", true) == 0)
				backupMethod = BackupMethod.None;
			else if (String.Compare(value, "OldestFirst", true) == 0)
				backupMethod = BackupMethod.OldestFirst;
			else if (String.Compare(value, "BySizeIncreasing", true) == 0)
				backupMethod = BackupMethod.BySizeIncreasing;
			else if (String.Compare(value, "Random", true) == 0)
				backupMethod = BackupMethod.Random;
			else
			{
				Debug.Assert(false, @"BackupAlgSettings::set_BackupAlgMethod(): invalid type.");
				// Debug.Assert does nothing in release builds, so an unknown name such as "Newest"
				// quietly stores BySizeIncreasing.
				backupMethod = BackupMethod.BySizeIncreasing;
			}
		}
		get
		{
			string retval;
			switch (backupMethod)
			{
				case BackupMethod.None:
					retval = "None";
					break;
				case BackupMethod.OldestFirst:
					retval = "OldestFirst";
					break;
				case BackupMethod.BySizeIncreasing:
					retval = "BySizeIncreasing";
					break;
				// Random is written out as "Random", which the setter reads back as Random.
				case BackupMethod.Random:
					retval = "Random";
					break;
				default:
					// Reached only for a value outside the four declared members, such as a cast
					// integer 7; that text then reads back as OldestFirst.
					retval = "OldestFirst";
					break;
			}
			return retval;
		}
	}

	public string VersioningMethod
	{
		set
		{
			if (String.Compare(value, "None", true) == 0)
				versioningMethod = VersioningMethods.VMT_None;
			else if (String.Compare(value, "OnChanged", true) == 0)
				versioningMethod = VersioningMethods.VMT_OnChanged;
			else if (String.Compare(value, "OnChangedInterval", true) == 0)
				versioningMethod = VersioningMethods.VMT_OnChangedInterval;
			else
			{
				Debug.Assert(false, @"BackupAlgSettings::set_VersioningMethod(): invalid type.");
				versioningMethod = VersioningMethods.VMT_None;
			}
		}
		get
		{
			string retval;
			switch (versioningMethod)
			{
				case VersioningMethods.VMT_None:
					retval = "None";
					break;
				case VersioningMethods.VMT_OnChanged:
					retval = "OnChanged";
					break;
				case VersioningMethods.VMT_OnChangedInterval:
					retval = "OnChangedInterval";
					break;
				default:
					// An out-of-range value is written as "OnChanged", so reading it back gives
					// VMT_OnChanged, not VMT_None.
					retval = "OnChanged";
					break;
			}
			return retval;
		}
	}

	public int MaxVersions
	{
		set
		{
			// Clamps into the range MinVersions to DefaultMaxVersions: a larger value becomes
			// DefaultMaxVersions and a smaller one becomes MinVersions.
			value = Math.Min(value, FileVersionArchive.DefaultMaxVersions);
			value = Math.Max(value, FileVersionArchive.MinVersions);
			maxVersions = value;
		}
		get { return maxVersions; }
	}


	public string TransmitMethod
	{
		set { transmitMethod = (TransmitMethodT)(int)SizeFormatter.ParseHex(value); }
		// Uppercase hex with no prefix, so TMT_Block_Disabled is written as "1".
		get { return ((int)transmitMethod).ToString("X"); }
	}

	[XmlIgnore()]
	public BackupMethod BackupAlgMethodCode
	{
		get { return backupMethod; }
	}
	[XmlIgnore()]
	public TransmitMethodT TransmitMethodCode
	{
		set { transmitMethod = value; }
		get { return transmitMethod; }
	}
	[XmlIgnore()]
	public VersioningMethods VersioningMethodCode
	{
		set { versioningMethod = value; }
		get { return versioningMethod; }
	}



	/// <summary>
	/// Declaration order gives None=0, BySizeIncreasing=1, Random=2, OldestFirst=3, but the XML
	/// stores the names, not these numbers.
	/// </summary>
	public enum BackupMethod
	{
		None,
		BySizeIncreasing,
		Random,
		OldestFirst
	};

	[Flags]
	public enum TransmitMethodT
	{
		TMT_None = 0x0000,
		TMT_Block_Disabled = 0x0001,
	};

	protected BackupMethod backupMethod;
	protected TransmitMethodT transmitMethod;
	protected VersioningMethods versioningMethod;
	protected int maxVersions;
}
