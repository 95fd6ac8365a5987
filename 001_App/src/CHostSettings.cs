/*
 * Serializable host and archive settings. The archive type and verification flags live in
 * protected fields, and the public string properties ArchiveType and ArchiveVerificationSetting
 * read and write them in text form; the enum-typed views are marked XmlIgnore. GetArchiveTypeStr
 * and GetArchiveTypeCode translate between the enum and its name. The constructor sets every
 * default, and Equals compares only part of the fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Diagnostics;
using System.Xml.Serialization;
using App.Messaging;

/// <summary>
/// Host and Archive settings.
/// </summary>
[Serializable]
public class CHostSettings
{
    /// <summary>
    /// Enable host mode and flush and such.
    /// </summary>
    public bool HostModeEnabled;
    public String   HostUrl;
    public int  HostPort;
    public String   HostedArchivePath;  // Base folder for client archives.
    /// <summary>
    /// Starts as an empty ArrayList in the constructor.
    /// </summary>
    public ArrayList OtherRemoteHosts;

    // Archive settings.
    protected String   DriveSuffixText;

    // Kept as a string in the serialized settings (see ArchiveType).
    protected ArchiveTypes ArchiveTypeValue;


    public int   FileBfrMode;

    public bool ZipTempFileEnabled;
    public int  ZipTempFileFlushTimeMinutes;

    // The prefix for the subdir folder on disk prefixed to number.
    public String   VersionFolderPrefix;


    /// <summary>
    /// Flag values combine bitwise; AVST_None means no verification.
    /// </summary>
    [FlagsAttribute]
    public enum ArchiveVerificationSettingT
    {
        AVST_None = 0x00,
        AVST_Verify_FileType = 0x01,
    }
    // Settings.
    protected ArchiveVerificationSettingT VerificationSettingValue;




    /// <summary>
    /// Returns the enum member's name. An unknown value fails the assert in debug builds and
    /// otherwise falls back to "Native".
    /// </summary>
    public static String GetArchiveTypeStr(ArchiveTypes Type)
    {
        String  Val;

        switch (Type)
        {
        case ArchiveTypes.Native:
            Val = ArchiveTypes.Native.ToString();
            break;
        case ArchiveTypes.Zip:
            Val = ArchiveTypes.Zip.ToString();
            break;
        case ArchiveTypes.Packed:
            Val = ArchiveTypes.Packed.ToString();
            break;
        case ArchiveTypes.Encrypted:
            Val = ArchiveTypes.Encrypted.ToString();
            break;
        default:
            Debug.Assert(false,"ArchiveSettings::get_ArchiveType(): invalid type");
            Val = ArchiveTypes.Native.ToString();
            break;
        }

        return Val;
    }

    /// <summary>
    /// Matches ignoring case, so "zip" gives Zip. An unknown string fails the assert and then falls
    /// back to Zip, not to the Native used by GetArchiveTypeStr.
    /// </summary>
    public static ArchiveTypes GetArchiveTypeCode(String pArchiveTypeStr)
    {
        ArchiveTypes    Val;

        if ( 0 == String.Compare(pArchiveTypeStr,"Native",true) )
            Val = ArchiveTypes.Native;
        else if ( 0 == String.Compare(pArchiveTypeStr,"Zip",true) )
            Val = ArchiveTypes.Zip;
        else if ( 0 == String.Compare(pArchiveTypeStr,"Packed",true) )
            Val = ArchiveTypes.Packed;
        else if ( 0 == String.Compare(pArchiveTypeStr,"Encrypted",true) )
            Val = ArchiveTypes.Encrypted;
        else
        {
            Debug.Assert(false,"ArchiveSettings::GetArchiveTypeCode(): invalid type");
            Val = ArchiveTypes.Zip;
        }

        return Val;
    }
    




    /// <summary>
    /// Defaults: host mode off, port 11037, archive type Encrypted, temp zip files on with a
    /// 60-minute flush, no verification.
    /// </summary>
    public CHostSettings()
    {
        HostModeEnabled = false; // Defaulted off.
        HostUrl = string.Empty;
        HostPort = 11037;
        HostedArchivePath = @"C:\TS";
        ArchiveTypeValue = ArchiveTypes.Encrypted;
        OtherRemoteHosts = new ArrayList();
        DriveSuffixText = string.Empty;

        FileBfrMode = 0;


        ZipTempFileEnabled = true;
        ZipTempFileFlushTimeMinutes = 60; // One hour.

        VersionFolderPrefix = "$V";

        VerificationSettingValue = ArchiveVerificationSettingT.AVST_None;
    }

    /// <summary>
    /// Kept out of XML so that only the string ArchiveType property carries the type.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public ArchiveTypes ArchiveTypeCode
    {
        get
        {
            return ArchiveTypeValue;
        }
    }

    /// <summary>
    /// Text form of the archive type. The setter parses through GetArchiveTypeCode, so "ENCRYPTED"
    /// is read as Encrypted.
    /// </summary>
    public String ArchiveType
    {
        get
        {
            return CHostSettings.GetArchiveTypeStr(ArchiveTypeValue);
        }

        set
        {
            ArchiveTypeValue = CHostSettings.GetArchiveTypeCode(value);
        }
    }
    
    
    public String ArchiveDriveSuffix
    {
        get
        {
            return DriveSuffixText;
        }

        set
        {
            DriveSuffixText = value;
        }
    }


    /// <summary>
    /// Written as uppercase hex with no prefix, so AVST_Verify_FileType gives "1". The setter
    /// passes the text to SizeFormatter.SafeConvertJavaStringToInt and casts the result to the
    /// flags.
    /// </summary>
    public String ArchiveVerificationSetting
    {
        get
        {
            int IntVal = (int)VerificationSettingValue;
            return IntVal.ToString("X");
        }

        set
        {
            VerificationSettingValue = (ArchiveVerificationSettingT)SizeFormatter.SafeConvertJavaStringToInt(value);
        }
    }

    [ System.Xml.Serialization.XmlIgnore]
    public ArchiveVerificationSettingT    ArchiveVerificationSettingCode
    {
        get
        {
            return VerificationSettingValue;
        }
    }





    //
    // Object Compare.
    [return:MarshalAs(UnmanagedType.U1)]
    public bool Equals(CHostSettings pOther)
    {
        // Host URL and archive path compare ignoring case. Archive type, drive suffix, version
        // prefix and OtherRemoteHosts take no part in the comparison.
        if ( HostModeEnabled != pOther.HostModeEnabled )
            return false;
        if ( 0 != String.Compare(HostUrl,pOther.HostUrl,true) )
            return false;
        if ( HostPort != pOther.HostPort )
            return false;
        if ( 0 != String.Compare(HostedArchivePath,pOther.HostedArchivePath,true) )
            return false;
        if ( ZipTempFileEnabled != pOther.ZipTempFileEnabled )
            return false;
        if ( ZipTempFileFlushTimeMinutes != pOther.ZipTempFileFlushTimeMinutes )
            return false;

        if ( FileBfrMode != pOther.FileBfrMode )
            return false;


        if ( VerificationSettingValue != pOther.VerificationSettingValue )
            return false;

        return true;
    }
}
