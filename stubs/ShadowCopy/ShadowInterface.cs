using System;
using System.IO;

/// <summary>
/// Stand-in for the Volume Shadow Copy helper, which copies a file that another program holds
/// locked by reading it from a snapshot of its volume. That service exists only on Windows, so
/// this plain copy is used instead: the volume is not used, the file is copied as it is, with its
/// last write time, and 0 (success) is returned. A failed copy returns the Windows error code of
/// the exception (112 for a full disk), as the shadow copy would.
/// </summary>
internal static class ShadowInterface
{
	public static int ShadowCopyFile( string volume, string source, string destination )
	{
		try
		{
			File.Copy( source, destination, true );
			File.SetLastWriteTimeUtc( destination, File.GetLastWriteTimeUtc( source ) );
			return 0;
		}
		catch( Exception ex )
		{
			return ex.HResult & 0xFFFF;
		}
	}
}
