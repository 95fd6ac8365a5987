/// <summary>
/// Defines numeric result codes. FileException lists file-operation failures numbered from zero in
/// declaration order. ZipErrors numbers archive-level errors from 100 and stream-level errors from
/// 500, with zero meaning no error. Three static integers, set once in the static constructor, give
/// general results: 0 for success, -1 for unknown and -2 for bad input.
/// </summary>
public class ZipErrorCodes
{
	public enum FileException
	{
		none,
		generic,
		fileNotFound,
		badPath,
		tooManyOpenFiles,
		accessDenied,
		invalidFile,
		removeCurrentDir,
		directoryFull,
		badSeek,
		hardIO,
		sharingViolation,
		lockViolation,
		diskFull,
		endOfFile
	}

	public enum ZipErrors
	{
		noError = 0,
		genericError = 100,
		badZipFile = 101,
		badCrc = 102,
		noCallback = 103,
		aborted = 104,
		abortedAction = 105,
		abortedSafely = 106,
		nonRemovable = 107,
		tooManyVolumes = 108,
		tooManyFiles = 109,
		tooLongData = 110,
		tooBigSize = 111,
		badPassword = 112,
		dirWithSize = 113,
		internalError = 114,
		notRemoved = 115,
		notRenamed = 116,
		platfNotSupp = 117,
		cdirNotFound = 118,
		cdir64NotFound = 119,
		noBBZInZip64 = 120,
		badAesAuthCode = 121,
		noZip64 = 122,
		noAES = 123,
		streamEnd = 500,
		needDict = 501,
		errNo = 502,
		streamError = 503,
		dataError = 504,
		memError = 505,
		bufError = 506,
		versionError = 507
	}

	public static int InputError;

	public static int Success;

	public static int Unknown;

	static ZipErrorCodes()
	{
		ZipErrorCodes.Success = 0;
		ZipErrorCodes.Unknown = -1;
		ZipErrorCodes.InputError = -2;
	}

	public ZipErrorCodes()
	{
	}
}
