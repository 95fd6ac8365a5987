/*
 * Produces a readable FileStream of one source file for transmission. OpenTransmitStream opens the
 * source and moves the stream onto a temp copy when asked, or onto a volume shadow copy when the
 * file cannot be opened directly. PrepareFile2 then may replace that stream with a zip archive or
 * an encrypted temp file, and rewinds it. The result is read through Stream, and a static counter
 * of shadow-copy failures is shared by every instance.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	
	internal class TransmitFile
	{
		
		/// <summary>
		/// Goes up by 1 on each failed shadow copy other than an ArchiveException, and down by 1,
		/// not below 0, on each success; while it is 2 or more, no shadow copy is attempted.
		/// Example: two failures in a row make it 2, and the next locked file throws warning 3116.
		/// </summary>
		protected static int ShadowErrorCount;

		
		protected string SourceFileName;

		
		protected ArchiveTypes TransmitType;

		
		protected bool MakeReplica;

		
		protected string TempFileName;

		
		protected FileStream TransmitStream;

		
		protected QProgressInfo ProgressInfo;

		
		public TransmitFile(string pSrcFileName, ArchiveTypes TransmitType, [MarshalAs(UnmanagedType.U1)] bool MakeReplica, QProgressInfo.QProgressCallback pCallback)
		{
			this.ResetState();
			this.SourceFileName = pSrcFileName;
			this.TransmitType = TransmitType;
			this.MakeReplica = MakeReplica;
			this.ProgressInfo = new QProgressInfo(pCallback);
		}

		
		public void PrepareFile2(BackupProfile b, string c)
		{
			ZipArchiver zipArchiver;
			string text = string.Empty;
			bool flag = false;
			bool flag2 = false;
			try
			{
				int num;
				if (this.TransmitType == ArchiveTypes.Native && this.MakeReplica)
				{
					num = 1;
				}
				else
				{
					num = 0;
				}
				// A temp copy of the source is asked for only when a Native transmission makes a
				// replica.
				bool flag3 = (byte)num != 0;
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "QTransmitFile::PrepareFile(): Entry, TransmitType:{0}, Replicate:{1}, File:{2}", this.TransmitType.ToString(), flag3.ToString(), this.SourceFileName);
				flag = this.OpenTransmitStream(flag3);
				// OpenTransmitStream returned true although no copy was asked for, which means the
				// stream came from a shadow copy.
				if (flag && !flag3)
				{
					TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "QTransmitFile::PrepareFile(): created replica of {0}", this.SourceFileName);
				}
				// text names the file the stream reads now: either the source, or a temp copy that
				// flag says must be deleted.
				text = this.TransmitStream.Name;
				if (this.TransmitType == ArchiveTypes.Zip || this.TransmitType == ArchiveTypes.Packed)
				{
					this.ProgressInfo.ProgressStr = string.Format("{0} (preparing)", Path.GetFileName(this.SourceFileName));
					zipArchiver = new ZipArchiver(ZipArchiver.NewArchiveName());
					// Local backups follow the destination's Encrypted and Compressed settings;
					// any other destination always gets password c and maximum compression.
					if (b.DestSettings.IsLocalBackup)
					{
						if (b.DestSettings.Encrypted)
						{
							zipArchiver.Password = c;
						}
						if (b.DestSettings.Compressed)
						{
							zipArchiver.CompressionLevel = ZipArchiver.ZipCompression.Max;
						}
						else
						{
							zipArchiver.CompressionLevel = ZipArchiver.ZipCompression.NoCompression;
						}
					}
					else
					{
						zipArchiver.Password = c;
						zipArchiver.CompressionLevel = ZipArchiver.ZipCompression.Max;
					}
					try
					{
						zipArchiver.QueueCompress(text, this.SourceFileName, false);
						zipArchiver.WaitWithProgress(this.ProgressInfo, (uint)MyAppException.SetWarning(3129), true);
					}
					catch (MyAppException)
					{
						// On failure the archive is discarded, and flag2 makes the finally block
						// close the stream and delete the temp copy.
						System.Threading.Thread.Sleep(500);
						zipArchiver.Discard(true);
						flag2 = true;
						throw;
					}
					// Once the archive exists, the input stream is closed, its temp copy deleted,
					// and Stream reopened on the archive, whose name becomes TempFileName.
					this.TransmitStream.Close();
					this.TransmitStream = null;
					if (flag)
					{
						FileIoManager.DeleteFile2(text);
					}
					this.TempFileName = zipArchiver.ArchiveName;
					this.TransmitStream = File.Open(this.TempFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				else if (this.TransmitType == ArchiveTypes.Encrypted && !b.DestSettings.Relay)
				{
					// Relay destinations are kept out of this branch, so their Encrypted files are
					// sent as opened, the same as Native ones.
					this.ProgressInfo.ProgressStr = string.Format("{0} (encrypting)", Path.GetFileName(this.SourceFileName));
					string text2 = FileIoManager.GetTempFileName2(Settings.CurrentSettings.SystemSettings.TmpDir);
					try
					{
						// Fails early when the temp directory lacks room for a file the size of
						// the source.
						FileIoManager.CheckDiskSpace(text2, FileIoManager.GetFileSize(this.SourceFileName), MyAppException.SetWarning(3117), true);
						ThreadedHostFile hostFile = new ThreadedHostFile();
						hostFile.QueueEncrypt(text, text2, c, false);
						hostFile.WaitWithProgress(this.ProgressInfo, 0u, true);
					}
					catch (MyAppException)
					{
						FileIoManager.DeleteFile2(text2);
						flag2 = true;
						throw;
					}
					this.TransmitStream.Close();
					this.TransmitStream = null;
					if (flag)
					{
						FileIoManager.DeleteFile2(text);
					}
					this.TempFileName = text2;
					this.TransmitStream = File.Open(this.TempFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				// Rewinds whichever stream is held so the reader starts at byte 0. For Native
				// files a temp copy stays open here and is known only through Stream.Name, because
				// TempFileName is set only for archives and encrypted files.
				this.TransmitStream.Seek(0L, SeekOrigin.Begin);
			}
			catch (MyAppException)
			{
				throw;
			}
			catch (Exception innerException)
			{
				throw new MyAppException(3128, string.Format("Error preparing file {0} for backup.", this.SourceFileName), innerException);
			}
			finally
			{
				if (flag2)
				{
					this.TransmitStream.Close();
					this.TransmitStream = null;
					if (flag)
					{
						FileIoManager.DeleteFile2(text);
					}
				}
			}
		}

		
		/// <summary>
		/// Reports the file the stream currently reads, which after PrepareFile2 may be a temp
		/// archive or an encrypted file rather than the source.
		/// </summary>
		public string Describe()
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(256);
			stringBuilder.Append("QTransmitFile");
			stringBuilder.AppendFormat(" Src:{0}", this.SourceFileName);
			if (this.TransmitStream != null)
			{
				stringBuilder.AppendFormat(" TransmitFileName:{0}", this.TransmitStream.Name);
			}
			else
			{
				stringBuilder.Append(" TransmitFileName:None");
			}
			return stringBuilder.ToString();
		}

		
		protected void ResetState()
		{
			this.TempFileName = string.Empty;
			this.TransmitStream = null;
		}

		
		/// <summary>
		/// Returns true when the stream ends up on a temp file, either a requested copy or a shadow
		/// copy, that the caller must delete. Returns false when the stream reads the source
		/// itself.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool OpenTransmitStream([MarshalAs(UnmanagedType.U1)] bool MakeCopy)
		{
			string text = null;
			string text2 = null;
			bool result = false;
			try
			{
				this.TransmitStream = FileIoManager.OpenFile(this.SourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (MyAppException ex)
			{
				// A failure to open the source is marked as a warning before it propagates.
				ex.Warning = true;
				throw;
			}
			if (MakeCopy && this.TransmitStream != null)
			{
				string fileName = string.Empty;
				try
				{
					this.ProgressInfo.ProgressStr = string.Format("{0} (preparing)", Path.GetFileName(this.SourceFileName));
					fileName = FileIoManager.GetTempFileName2(Settings.CurrentSettings.SystemSettings.TmpDir);
					FileIoManager fileIo = new FileIoManager();
					fileIo.CopyFromStream(this.TransmitStream, fileName, this.ProgressInfo, false);
					fileIo.WaitWithProgress(this.ProgressInfo, (uint)MyAppException.SetWarning(3127), true);
				}
				catch (MyAppException)
				{
					// Also a cancel (ArchiveException): the source is closed and the partial copy deleted.
					this.TransmitStream.Close();
					this.TransmitStream = null;
					if (fileName.Length != 0)
					{
						FileIoManager.DeleteFile2(fileName);
					}
					throw;
				}
				// The stream on the source is closed and replaced here by a stream on the copy.
				this.TransmitStream.Close();
				this.TransmitStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				result = true;
			}
			try
			{
				// A null stream from OpenFile is handled as a locked file. The edition, the OS
				// version, the local fixed drive and the shadow error count are checked in that
				// order, each failing check throwing its own code, before a shadow copy is made
				// into the temp directory.
				if (this.TransmitStream == null)
				{
					string str = string.Format("File {0} is locked.", this.SourceFileName);
					text2 = "File is locked.";
					if (!Edition2.EnbLockedFiles)
					{
						throw new MyAppException(1026, string.Format("{0} This edition does not support locked files.", text2));
					}
					if (!Win32Call.COSVersion.OSXPOrLater())
					{
						throw new MyAppException(1027, string.Format("{0} Locked file support requires Windows XP or later.", text2));
					}
					if (!Win32Call.DiskManagement.IsLocalFixedDrive(this.SourceFileName))
					{
						throw new MyAppException(1028, string.Format("{0} Locked file processing supported for local fixed drives only.", str));
					}
					if (TransmitFile.ShadowErrorCount >= 2)
					{
						throw new MyAppException(MyAppException.SetWarning(3116), string.Format("{0} Excessive Volume Shadow Service (VSS) errors, use is suspended.", text2));
					}
					this.ProgressInfo.ProgressStr = string.Format("{0} (shadow copy)", Path.GetFileName(this.SourceFileName));
					text = FileIoManager.GetTempFileName2(Settings.CurrentSettings.SystemSettings.TmpDir);
					FileIoManager fileIo = new FileIoManager();
					try
					{
						fileIo.ShadowCopy(this.SourceFileName, text, false);
						fileIo.WaitWithProgress(this.ProgressInfo, (uint)MyAppException.SetWarning(3115), true);
					}
					catch (ArchiveException)
					{
						// A cancel deletes the partial copy without counting toward the shadow
						// error limit.
						FileIoManager.DeleteFile2(text);
						throw;
					}
					catch (MyAppException)
					{
						TransmitFile.ShadowErrorCount += 1;
						FileIoManager.DeleteFile2(text);
						throw;
					}
					TransmitFile.ShadowErrorCount = Math.Max(0, TransmitFile.ShadowErrorCount - 1);
					this.TransmitStream = File.Open(text, FileMode.Open, FileAccess.Read, FileShare.Read);
					result = true;
				}
			}
			catch (MyAppException)
			{
				throw;
			}
			catch (Exception innerException)
			{
				throw new MyAppException(3133, string.Format("Error preparing file {0} for backup.", this.SourceFileName), innerException);
			}
			finally
			{
			}
			if (this.TransmitStream == null)
			{
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "QTransmitFile::GetFileStream(): Unable to obtain stream for {0}.", this.SourceFileName);
			}
			return result;
		}

		
		public FileStream Stream
		{
			get
			{
				return this.TransmitStream;
			}
		}

		
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		
		static TransmitFile()
		{
			TransmitFile.ShadowErrorCount = 0;
		}
	}
}
