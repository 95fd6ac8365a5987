/*
 * Declares an empty internal class QFileMgt with no members.
 */
namespace Win32Call
{
	internal class QFileMgt
	{
	}
}
