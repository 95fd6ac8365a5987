internal partial class Module
{
	// sizes of the separator arrays that QDateTime and CArchive split names with
	public const int SeparatorCount = 1;
	public const int UMAX_PATH = 260;
}
