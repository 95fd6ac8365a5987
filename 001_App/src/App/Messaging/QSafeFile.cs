/*
 * Tracks a temporary file being built for one or more sessions, together with its stream, its host
 * file and the list of session tokens that own it. A static SyncLock shared by every instance
 * serialises owner changes, opening and release. The last token in Owners is the current owner:
 * only it, or a null token, may release the stream. AddOwner2 keeps at most MaxOwners tokens by
 * dropping the oldest. CacheException is the error type raised when the temporary file can't be
 * opened.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	internal class CacheException : MyAppException
	{
		public CacheException( int ErrCode, string ErrString, System.Exception pException ) : base( ErrCode, ErrString, pException ) { }
		public CacheException( int ErrCode, string ErrString ) : base( ErrCode, ErrString ) { }
	}

	internal partial class InProcessFile
	{
		public static int DefaultReadSize = 0x19000;
		/// <summary>
		/// One lock for all instances, so owner changes and opens on different files also wait for
		/// each other.
		/// </summary>
		protected static Object SyncLock = new Object();
		/// <summary>
		/// AddOwner2 trims Owners to this count, removing from the front.
		/// </summary>
		protected static Int32 MaxOwners = 4;
		public System.Collections.ArrayList Owners;
		public String OwnerName;
		public String FileGuid;
		public String TmpFileName;
		public String NativeFileName;
		protected System.IO.FileStream OpenStream;
		protected QCrc FileCrc;
		protected HostFile HostFileHandle;

		/// <summary>
		/// The creating session becomes the first owner and supplies the owner name and the machine
		/// GUID that later ownership checks compare against. An empty native name leaves
		/// NativeFileName as the empty string set by InitializeFields.
		/// </summary>
		public InProcessFile( SessionToken pOwnerToken, String pTmpFileName, String pNativeFileName ) {
			this.InitializeFields();
			this.Owners.Add( pOwnerToken );
			this.OwnerName = pOwnerToken.UserName;
			this.FileGuid = pOwnerToken.MachineGuid;
			this.TmpFileName = pTmpFileName;
			if( SizeFormatter.IsNotEmpty( pNativeFileName ) ) {
				this.NativeFileName = pNativeFileName;
			}
		}

		/// <summary>
		/// Builds a one-line description for trace output. It includes only the non-empty names,
		/// the CRC, the temp file size, and every owner, with Owner made plural above one.
		/// </summary>
		public String Describe() {
			Int32 index;
			String plural;
			System.Text.StringBuilder builder = new System.Text.StringBuilder( 128 );

			if( SizeFormatter.IsNotEmpty( this.OwnerName ) ) {
				builder.Append( String.Format( "Name:{0}", this.OwnerName ) );
			}
			if( SizeFormatter.IsNotEmpty( this.TmpFileName ) ) {
				builder.Append( String.Format( " Tmp:{0}", this.TmpFileName ) );
			}
			if( SizeFormatter.IsNotEmpty( this.NativeFileName ) ) {
				builder.Append( String.Format( " Native:{0}", this.NativeFileName ) );
			}
			builder.Append( String.Format( " Crc:{0}", this.FileCrc.Dump() ) );
			if( SizeFormatter.IsNotEmpty( this.TmpFileName ) ) {
				builder.AppendFormat( " Sz:{0}", SizeFormatter.FormatSize( FileIoManager.GetFileSize( this.TmpFileName ) ) );
			}
			if( SizeFormatter.IsNotEmpty( this.FileGuid ) ) {
				builder.Append( String.Format( " Guid:{0}", this.FileGuid ) );
			}
			if( this.Owners.Count > 1 ) {
				plural = "s";
			}
			else {
				plural = String.Empty;
			}
			Int32 ownerCount = this.Owners.Count;
			builder.Append( String.Format( " {0} Owner{1}:", ownerCount.ToString(), plural ) );
			index = 0;
			if( 0 < this.Owners.Count ) {
				do {
					builder.Append( String.Format( " {0}", ( (SessionToken) ( this.Owners[index] ) ).Describe() ) );
					index = index + 1;
				} while( index < this.Owners.Count );
			}
			return builder.ToString();
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool MatchesGuid( SessionToken pOwnerToken ) {
			// Case-sensitive comparison against the token's machine GUID.
			return ( String.Compare( this.FileGuid, pOwnerToken.MachineGuid, false ) == 0 );
		}

		/// <summary>
		/// Adds the token unless a token for the same session is already listed, so repeated calls
		/// don't duplicate it. It then trims the list. If a sixth distinct session is added with
		/// MaxOwners at 4, the two oldest entries at the front are removed. PurgeOwners takes the
		/// same lock again, which Monitor allows on one thread.
		/// </summary>
		public void AddOwner2( SessionToken token ) {
			Int32 index;
			bool found;
			SessionToken owner;

			try {
				System.Threading.Monitor.Enter( SyncLock );
				found = false;
				index = 0;
				while( index < this.Owners.Count ) {
					owner = ( (SessionToken) ( this.Owners[index] ) );
					if( token.IsSameSession( owner ) ) {
						found = true;
						break;
					}
					index = index + 1;
				}
				if( !found ) {
					this.Owners.Add( token );
					TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::AddOwner(): add {0} to {1}", token.Describe(), this.Describe() );
				}
				this.PurgeOwners();
			}
			finally {
				System.Threading.Monitor.Exit( SyncLock );
			}
		}

		/// <summary>
		/// Removes the first token of the same session, or clears every owner when token is null.
		/// </summary>
		public void RemoveOwner2( SessionToken token ) {
			Int32 index;
			SessionToken owner;

			try {
				System.Threading.Monitor.Enter( SyncLock );
				if( token != null ) {
					TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::RemoveOwner(): remove {0} from {1}", token.Describe(), this.Describe() );
					index = 0;
					while( index < this.Owners.Count ) {
						owner = (SessionToken) this.Owners[index];
						if( token.IsSameSession( owner ) ) {
							this.Owners.RemoveAt( index );
							break;
						}
						index = index + 1;
					}
				}
				else {
					TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::RemoveOwner(): removing all owners from {0}", this.Describe() );
					this.Owners.Clear();
				}
			}
			finally {
				System.Threading.Monitor.Exit( SyncLock );
			}
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool IsCurrentOwner( SessionToken pOwnerToken ) {
			bool result;

			if( !this.MatchesGuid( pOwnerToken ) ) {
				System.Diagnostics.Debug.Assert( false, "InProcessFile::CurrentOwner()" );
				throw new MyAppException( 3291, "InProcessFile::CurrentOwner()" );
			}
			if( this.Owners.Count != 0 ) {
				result = ( (SessionToken) ( this.Owners[this.Owners.Count - 1] ) ).IsSameSession( pOwnerToken );
			}
			else {
				result = true;
			}
			return result;
		}

		public void ReleaseOwner( SessionToken token ) { this.ReleaseFile( token, false ); }

		/// <summary>
		/// A non-null token that isn't the current owner changes nothing beyond a trace line. A
		/// null token or the current owner closes the stream and calls Close2 on the host file, but
		/// the HostFileHandle reference is kept. clearTmpName also forgets the temp file name.
		/// </summary>
		public void ReleaseFile( SessionToken token, [MarshalAs( UnmanagedType.U1 )] bool clearTmpName ) {
			try {
				System.Threading.Monitor.Enter( InProcessFile.SyncLock );
				if( token != null && !this.IsCurrentOwner( token ) ) {
					TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::Release(): {0} not the owner of {1}", token.Describe(), this.Describe() );
				}
				else {
					if( this.OpenStream != null ) {
						TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::Release(): releasing {0}", this.Describe() );
						this.OpenStream.Close();
						this.OpenStream = null;
					}
					if( this.HostFileHandle != null ) {
						TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::Release(): releasing HostFile {0}", this.Describe() );
						this.HostFileHandle.Close2();
					}
					if( clearTmpName ) {
						this.TmpFileName = String.Empty;
					}
				}
			}
			catch( System.Exception ) {
				throw;
			}
			finally {
				System.Threading.Monitor.Exit( InProcessFile.SyncLock );
			}
		}

		/// <summary>
		/// Releases unconditionally (null token) and deletes the old temp file before adopting the
		/// new stream and its name as the file this object tracks.
		/// </summary>
		public void ReplaceFile( SessionToken token, System.IO.FileStream stream ) {
			this.ReleaseOwner( null );
			FileIoManager.DeleteFile2( this.TmpFileName );
			this.TmpFileName = stream.Name;
			this.OpenStream = stream;
			TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::Replace(): Exit {0}", this.Describe() );
		}

		/// <summary>
		/// Releases the stream, drops every owner and deletes the temp file. Application errors
		/// along the way are ignored, so the call does not throw them.
		/// </summary>
		public void DeleteFile() {
			try {
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFile::Delete(): {0}", this.Describe() );
				this.ReleaseOwner( null );
				this.RemoveOwner2( null );
				FileIoManager.DeleteFile2( this.TmpFileName );
			}
			catch( MyAppException ) { }
		}

		/// <summary>
		/// Opens the temp file for writing with no sharing only if no stream is held yet; later
		/// calls return the same stream. An open failure is wrapped as CacheException 3290.
		/// </summary>
		public System.IO.FileStream OpenFile() {
			try {
				System.Threading.Monitor.Enter( SyncLock );
				if( this.OpenStream == null ) {
					this.OpenStream = System.IO.File.Open( this.TmpFileName, System.IO.FileMode.Open, System.IO.FileAccess.Write, System.IO.FileShare.None );
				}
			}
			catch( System.Exception ex ) {
				throw new CacheException( 3290, String.Format( "Error accessing file {0}.", this.TmpFileName ), ex );
			}
			finally {
				System.Threading.Monitor.Exit( SyncLock );
			}
			return this.OpenStream;
		}

		protected void InitializeFields() {
			this.Owners = new System.Collections.ArrayList();
			this.OwnerName = string.Empty;
			this.FileGuid = string.Empty;
			this.TmpFileName = string.Empty;
			this.NativeFileName = string.Empty;
			this.OpenStream = null;
			this.HostFileHandle = null;
			this.FileCrc = new QCrc();
		}

		/// <summary>
		/// Removes the oldest entries from the front until MaxOwners remain, so the latest owners,
		/// including the current one at the end, are kept.
		/// </summary>
		protected void PurgeOwners() {
			try {
				System.Threading.Monitor.Enter( InProcessFile.SyncLock );
				if( this.Owners.Count > InProcessFile.MaxOwners ) {
					Int32 index;
					Int32 excess = this.Owners.Count - InProcessFile.MaxOwners;
					index = 0;
					while( index < excess ) {
						this.Owners.RemoveAt( 0 );
						index = index + 1;
					}
				}
			}
			catch( System.Exception ex ) {
				new MyAppException( MyAppException.SetWarning( 3292 ), "InProcessFile::Purge()", ex );
			}
			finally {
				System.Threading.Monitor.Exit( InProcessFile.SyncLock );
			}
		}

		public System.IO.FileStream FS { get { return this.OpenStream; } set { this.OpenStream = value; } }
		public HostFile HostFile { get { return this.HostFileHandle; } set { this.HostFileHandle = value; } }
		public QCrc Crc { get { return this.FileCrc; } }

		/// <summary>
		/// Only suppresses finalization; the stream and host file are released through ReleaseFile
		/// or DeleteFile.
		/// </summary>
		public void Dispose() {
			System.GC.SuppressFinalize( this );
		}
	}
}
