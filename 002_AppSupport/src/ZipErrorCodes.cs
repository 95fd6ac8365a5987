/// <summary>
/// The wrapping class that holds all of the error enumerations used in the library calls.
/// </summary>
public class ZipErrorCodes {

	/// <summary>Operation was successful.</summary>
	public static int Success = 0;
	/// <summary>Operation was not successful because of an unspecified error.</summary>
	public static int Unknown = -1;
	/// <summary>Operation was not successful because the input parameters were incorrect.</summary>
	public static int InputError = -2;

	/// <summary>
	/// Used by several API calls to signal the nature of an error last given.
	/// </summary>
	public enum FileException
	{
		/// <summary>
		/// Listed from high to low; 0 means no error.
		/// </summary>
		endOfFile = 14,
		diskFull = 13,  
		lockViolation  = 12,  
		sharingViolation = 11,  
		hardIO         = 10,  
		badSeek        = 9,  
		directoryFull  = 8,  
		removeCurrentDir = 7, 
		invalidFile    = 6,  
		accessDenied   = 5,  
		tooManyOpenFiles = 4,  
		badPath        = 3,  
		fileNotFound  = 2,  
		generic = 1,  
		none = 0
	};

	/// <summary>
	/// Used to indicate the success or failure of an operation.
	/// </summary>
	public enum ZipErrors
	{
		/// <summary>
		/// The stream errors take 500 and up so they never overlap the archive errors in the 100s.
		/// </summary>
		versionError = 507,
		bufError = 506,
		memError = 505, // there is not enough memory to perform the operation
		dataError = 504, 
		streamError = 503,
		errNo = 502,
		needDict = 501,
		streamEnd = 500, // the end of the zipped stream was reached
		noAES = 123,


		noZip64 = 122,
		badAesAuthCode = 121,
		noBBZInZip64 = 120, 
		cdir64NotFound = 119, 
		cdirNotFound = 118, 
		platfNotSupp = 117,
		notRenamed = 116,
		notRemoved = 115,
		internalError = 114,
		dirWithSize = 113,
		badPassword	= 112,
		tooBigSize = 111,
		tooLongData = 110,
		tooManyFiles = 109,
		tooManyVolumes = 108,
		nonRemovable = 107,
		abortedSafely = 106,
		abortedAction = 105,
		aborted = 104,
		noCallback = 103, // nobody set up the event handler
		badCrc = 102, // the CRC of the data was invalid
		badZipFile = 101, // the zip file structure was invalid
		genericError = 100, // unspecified error
		/// <summary>
		/// Success is 0 here, the same as ZipErrorCodes.Success.
		/// </summary>
		noError = 0 // no error; success
	};
}
