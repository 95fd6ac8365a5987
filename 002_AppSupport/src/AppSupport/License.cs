/*
 * A License turns a 24-character key into a 15-byte buffer, validates it and exposes bit fields
 * packed in LicenseData, while static members hold the current license and copy its edition into
 * EditionFeatures. The constructor steps run in a fixed order: InitializeDefaults, then DecodeKey
 * filling KeyBytes, then mn(), then EvaluateValidity setting ValidFlag. A null or empty key keeps
 * the defaults with ValidFlag true, and any other length than 24 only clears ValidFlag. Most
 * getters slice bits out of LicenseData, so they show the same data EvaluateValidity judged.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace AppSupport
{
	/// <summary>
	/// Represents a license key.	Also has static members that manage the
	/// concept of a current license.
	/// </summary>
	partial class License
	{
		public static License CurLicense
		{
			get 
			{
				// Debug builds assert that ApplyLicense or ResetToUnlicensed has run, and release
				// builds may return null.
				Debug.Assert(CurrentLicense != null, StringTable.DecodeText11848Len76());
				return CurrentLicense;
			}
			protected set
			{
				CurrentLicense = value;
			}
		}

		protected static License CurrentLicense = null;
		/// <summary>
		/// These statics are overwritten by every InitializeDefaults call, so constructing any
		/// License refreshes them.
		/// </summary>
		protected static int AssemblyMajor = 0;//m_AppVersionMajor;
		protected static int AssemblyMinor = 0;//m_AppVersionMinor;
		protected static string BuildText = null;//m_pAppVersionBuildStr;
		protected uint UuidValue = 0;//m_MachineUuid;
		protected LicenseStruct LicenseData;
		protected byte[] KeyBytes = null;//m_pLicenseBits;
		protected int ReservedValue = 0;
		protected bool ValidFlag = true;//m_IsValidLicense
		protected string LicenseKeyText = null;
		/// <summary>
		/// When true, DecodeKey shifts each symbol index by a running value before packing it.
		/// </summary>
		protected static bool ReverseDecode = true;
		/// <summary>
		/// 24 characters in groups of 8, each group giving 5 bytes, gives 3 × 5 = 15 bytes.
		/// </summary>
		protected const int KeyByteCount = 15;//kBaseDataLength
		protected const int KeyCharCount = 24;//kBase64LicenseKeyStrLen
		const int BitsPerSymbol = 5;
		const int ByteBits = 8;//kBitsPerByte
		const int AlphabetSize = 32;
		/// <summary>
		/// Each character adds 5 bits to the packed value while the loop counter grows by 7, so 8
		/// characters reach 56 and yield 40 bits.
		/// </summary>
		const int ShiftWidth = 5;//kDestBitsPerChar
		const int GroupSize = 7;//kSrcBitsPerChar
		/// <summary>
		/// A character's position in this table is its symbol value; only the low 5 bits are kept.
		/// </summary>
		protected static string Alphabet = StringTable.DecodeText9808Len64();

		public static void ApplyLicense(License new_val) {
			// new_val must be non-null because its EditionCode is read straight back through
			// CurLicense.
			License.CurLicense=new_val;
			EditionFeatures.EditionCode = CurLicense.EditionCode;
		}

		public static void ResetToUnlicensed() {
			// With a null key the edition is the default byte 1, read back as (Options)(1 & 15).
			License.CurLicense=new License(null,0);
			EditionFeatures.EditionCode = CurLicense.EditionCode;
		}

		public License() { InitializeDefaults(); }//LicenseInfo
		
		public License(string pKeyStr, uint Uuid) { InitializeDefaults();//LicenseInfo
			// A null or empty key skips decoding, so the object keeps its defaults and stays
			// flagged valid.
			if(!((pKeyStr==null)||(pKeyStr.Length<1))){
				// This literal must match KeyCharCount.
				if(pKeyStr.Length==24){
					LicenseKeyText=pKeyStr;
					UuidValue=Uuid;
					KeyBytes=this.DecodeKey(pKeyStr);
					mn();
					this.EvaluateValidity(Uuid);
				}
				else{
					ValidFlag=false;
				}
			}
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool CrcMatches(ushort TheCrc){//CheckCrc
			// ComputeChecksum asserts a 15-byte buffer; on a default license it sums zeros and
			// gives 0.
			return this.ComputeChecksum(KeyBytes)==TheCrc;
		}

		protected void InitializeDefaults() {

			ValidFlag = true;

			LicenseKeyText = null;
			UuidValue = 0;
			LicenseData = new LicenseStruct();
			// KeyBytes always starts at the 15-byte size the checksum expects.
			byte[] byte_array=new byte[15];
			byte_array.Initialize();KeyBytes = byte_array;
			// Defaults are product 1, edition byte 1, one license and a duration field of 0, so
			// LicenseMethod reads (Modes)0.
			LicenseData.ProductNameCode = 1;
			LicenseData.EditionCode = (byte)1;
			LicenseData.VersionMin = 0;

			LicenseData.VersionMax = 0;
			LicenseData.SerialNumberLower = 0;
			LicenseData.SerialNumberUpper = 0;

			LicenseData.LicenseDuration = 0;
			LicenseData.nLicenses = 1;

			Version VersionNo = Assembly.GetExecutingAssembly().GetName().Version;

			AssemblyMajor = VersionNo.Major;
			AssemblyMinor = VersionNo.Minor;

			// Build and Revision are joined with a separator string into one argument before
			// formatting.
			BuildText = string.Format(StringTable.DecodeText12274Len22(),VersionNo.Major.ToString(),VersionNo.Minor.ToString(),
				VersionNo.Build.ToString()+StringTable.DecodeText74Len2()+VersionNo.Revision.ToString());
		}

		protected void EvaluateValidity(uint uuid) {//CalcInternalFields

			bool is_valid = false;

			// Validity needs all of these, in order: a checksum match, a serial of at most 99000,
			// the per-method limits below, a known edition and a method value under 15. Failing
			// any of them leaves is_valid false.
			if(CrcMatches(LicenseData.CRC)) {

				if(this.SerialNumber<=99000){

					bool is_rejected = false;

					// PerpetualMajVersion keys are rejected when max major exceeds 10, min major
					// exceeds 1 or the count exceeds 2000.
					if(this.LicenseMethod==Modes.PerpetualMajVersion) {
						if((this.MaxMajorVersion>10)||(this.MinMajorVersion>1)||(this.LicenseCount>2000))
							is_rejected = true;
					}
					else if(this.LicenseMethod==Modes.Term) {
						// Term keys must carry the uuid's low and high words in VersionMin and
						// VersionMax, a duration of at most 365 and a LicenseCount from 2008 to
						// 2099; Expired reads that count as the year.
						if((LicenseData.VersionMin!=BitUtils.LowWord(uuid))||(LicenseData.VersionMax!=BitUtils.HighWord(uuid))||
							(this.LicenseDuration>365)||(this.LicenseCount<2008)||(this.LicenseCount>2099))
							is_rejected = true;
					}

					if(!is_rejected && EditionFeatures.IsEditionEnabled(this.EditionCode)) {

						// LicenseMethod comes from the top 4 bits of a ushort, so it is at most 15
						// and only 15 is excluded.
						if((int)this.LicenseMethod<15) {

							is_valid = true;
						}
					}
				}
			}
			ValidFlag = is_valid;
		}

		protected byte GetLowByte(ushort b) { return (byte)b; }//LowByte

		protected byte GetHighByte(ushort b) { return (byte)(b >> 8); }//HighByte

		protected ushort ComputeChecksum(byte[] b) {//ComputeCrc

			Debug.Assert(b.Length==15);
			ushort crc=0;

			// Sums bytes 0 to 12 into a ushort, wrapping on overflow; the last two bytes are not
			// summed. For example, bytes 1, 2 and 3 followed by zeros give 6.
			for(int i=0;i<b.Length-2;++i)
				crc+=(ushort)b[i];
			
			return crc;
		}

		protected byte[] DecodeKey(string pB64_str) {

			int nBytesEncoded=pB64_str.Length;
			// The length must be a multiple of 8 so each group yields exactly 5 bytes.
			Debug.Assert(nBytesEncoded%8==0);

			byte[] pDest_arrBits=new byte[nBytesEncoded/8*5];
			pDest_arrBits.Initialize();

			if(24==nBytesEncoded) {

				int nDestPosit=0;
				int nSrcPosit=0;
				int k=0;
				uint g_for_phi=0;
				do {

					int Shift=0;
					ulong TempBits=0;
					uint nGot=0;
					int byte_pos=0;
					do {
						sbyte pChar_signed = (sbyte)pB64_str[byte_pos + nSrcPosit];int pChar=(int)pChar_signed;
						// A character not in Alphabet gives -1, which becomes 0xFFFFFFFF as uint;
						// the mask below keeps only 31 of it.
						uint ui32=(uint)Alphabet.IndexOf((char)pChar);

						//Phi
						if(ReverseDecode) {
							// Combines the group offset g_for_phi, the bit counter nGot and the
							// previous raw index k in wrapping uint arithmetic; the later 0x1f
							// mask reduces the result mod 32.
							ui32=g_for_phi-nGot-(uint)k+ui32;
						}
						// k is never reset between groups, so the first character of a group
						// depends on the last character of the group before it.
						k=Alphabet.IndexOf((char)pChar);

						// Places the value at bit Shift (0, 5, …, 35), so the first character
						// supplies the least significant bits.
						TempBits|=(((ulong)(ui32&0x1f))<<Shift);

						++byte_pos;
						// nGot goes 7, 14, …, 56, so each group reads exactly 8 characters.
						nGot+=GroupSize;
						Shift+=ShiftWidth;
					} while(nGot<56);

					// Writes the 40 bits as 5 bytes, low byte first.
					for(int m=0;m<40;m+=ByteBits) {
						pDest_arrBits[nDestPosit]=(byte)(TempBits>>m);
						++nDestPosit;
					}
					// Each later group's offset drops by 35 (wrapping), so equal characters decode
					// differently in different groups.
					g_for_phi-=35;

					nSrcPosit+=8;
				} while(nSrcPosit<24);

				return pDest_arrBits;
			}

			// This is reached only for lengths other than 24, which the constructor never passes;
			// the zeroed result then has 0xaa as its first byte.
			Debug.Assert(false,StringTable.DecodeText11358Len40());
			pDest_arrBits[0]=0xaa;
			return pDest_arrBits;
		}

		public static int MajorVersion { get { return AssemblyMajor; } }

		public static int MinorVersion { get { return AssemblyMinor; } }

		public static string BuildStr { get { Debug.Assert(null!=BuildText,StringTable.DecodeText10192Len48());return BuildText; } }

		public bool IsValidLicense { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get { return ValidFlag;} }

		public uint ProductNameCode { get { return LicenseData.ProductNameCode; } }

		/// <summary>
		/// The low 4 bits of the edition byte are the edition; FeatureCode takes the high 4 bits.
		/// </summary>
		public Options EditionCode { get { return (Options)(LicenseData.EditionCode&15); } }

		public uint FeatureCode { get { return ((uint)LicenseData.EditionCode)>>4; } }

		/// <summary>
		/// Serial is Upper &lt;&lt; 16 | Lower.
		/// </summary>
		public uint SerialNumber { get { return ((uint)LicenseData.SerialNumberUpper<<16|LicenseData.SerialNumberLower); } }

		/// <summary>
		/// Only the low byte of each version field is used, and the minor bounds are fixed at 0xFF
		/// and 0.
		/// </summary>
		public uint MaxMajorVersion { get { return LicenseData.VersionMax & 0xFF; } }//MaxMajorVersion

		public uint MaxMinorVersion { get { return 0xFF; } }

		public uint MinMajorVersion { get { return LicenseData.VersionMin & 0xFF; } }//MinMajorVersion

		public uint MinMinorVersion { get { return 0; } }

		/// <summary>
		/// The top 4 bits of LicenseDuration hold the method and the low 12 bits the duration.
		/// </summary>
		public Modes LicenseMethod { get { return (Modes)(LicenseData.LicenseDuration >> 12); } }

		public uint LicenseDuration { get { return LicenseData.LicenseDuration & 0x0FFF; }
			// The setter keeps the method bits: a field of 0x2123 set to 5 becomes 0x2005.
			protected set { LicenseData.LicenseDuration = (ushort)(LicenseData.LicenseDuration & 0xF000);
				LicenseData.LicenseDuration = (ushort)(LicenseData.LicenseDuration | (value & 0x0FFF)); } }

		public int LicenseCount { get { return LicenseData.nLicenses; } }

		public string LicenseKeyStr { get { return LicenseKeyText != null ? LicenseKeyText : string.Empty; } }
		
		public uint Uuid { get { return UuidValue; } }
		
		public LicenseStruct LicenseStructure { get { return LicenseData; } }

		/// <summary>
		/// True once a 24-character key reached the constructor, whether or not it validated.
		/// </summary>
		public bool IsLicenseDefined {
			//If license exists , we expect it to be 24 valid chars.
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get { return (LicenseKeyText!=null)&&(LicenseKeyText.Length==License.KeyCharCount); }
		}

		public int MaxHostedUserCount {get{int user_count=EditionFeatures.MaxHostedUsers;
				// EditionFeatures.MaxHostedUsers reads the global current edition, not this
				// license's, and only a PsychoPro license can raise it with its count.
				if(this.EditionCode==Options.PsychoPro)
					user_count=Math.Max(user_count,this.LicenseCount);
				return user_count;
			}}

		public bool Expired {[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get{
				bool return_type=false;
				// Only Term licenses expire. For example, a duration of 100 and a count of 2030
				// expire from UTC day index 101 of 2030, or any date in a later year.
				if(Modes.Term==LicenseMethod){
					int license_year=(int)LicenseDuration;
					int expire_year=LicenseCount;

					DateTime Local=DateTime.UtcNow;
					// DayOfYear is 1-based, so subtracting 1 compares it with the 0-based stored
					// day.
					int Day=Local.DayOfYear-1;
					int Year=Local.Year;
										
					if((Year>expire_year)||((Year==expire_year)&&(Day>license_year)))
						return_type=true;
				}
				return return_type;
		}}

		/// <summary>
		/// Only suppresses finalization of this object.
		/// </summary>
		public void ReleaseResources() { GC.SuppressFinalize(this); }//~LicenseInfo
	}
}
