using System;
using System.IO;
using App.Messaging;

/// <summary>
/// Machine settings: the folder for temporary files.
/// </summary>
[Serializable]
public class CSystemSettings
{
	// Empty means the system's temporary folder.
	public string TmpDir;

	public CSystemSettings()
	{
		TmpDir = string.Empty;
	}

	public string GetEffectiveTmpDir()
	{
		return SizeFormatter.HasText(TmpDir) ? TmpDir : Path.GetTempPath();
	}
}
