/*
 * Shares FolderItem calculations among callers through one reference-counted list, guarded by
 * Monitor on the list itself. AddItem returns the id of an existing equal item or stores the new
 * one, and RemoveItem releases one reference and drops the item at zero. Queries by id go through
 * FindFolderItem, and JobHandler repeatedly recalculates stale items from a snapshot of the list.
 */
using System;
using System.Timers;
using System.Collections;
using System.IO;
using System.Threading;
using System.Diagnostics;


using App.Messaging;



public class CFileCalc : JobThread
{
	protected ArrayList		itemList = new ArrayList();


	/// <summary>
	/// If an equal item (by FolderItem.Equals) is present, its RefCount rises and its id is
	/// returned, leaving pFolderItem unused; otherwise pFolderItem is stored with RefCount 1. Two
	/// callers adding equal items thus share the first one's id, with RefCount 2.
	/// </summary>
	public int AddItem( FolderItem pFolderItem )
	{
		int				Id = -1;
		int				i;
		bool			bFound = false;
		FolderItem		FI = null;

		Monitor.Enter( itemList );

		for( i = 0; i < itemList.Count; i++ )
		{
			FI = (FolderItem) itemList[i];
			if( FI.Equals( pFolderItem ) == true )
			{
				Id = FI.Id;
				FI.RefCount += 1;

				bFound = true;
				break;
			}
		}

		if( bFound == false )
		{
			FI = pFolderItem;

			pFolderItem.RefCount = 1;

			itemList.Add( pFolderItem );
			Id = pFolderItem.Id;

			// The first item starts the calculation job, which then keeps every item current.
			if( Ready )
				StartJob2();
		}

		Monitor.Exit( itemList );

		i =  FI.RefCount;

		TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "CFileCalc::AddItem(): {0} Found={1}, RefCount={2}.", FI.FolderName, bFound.ToString(), i.ToString() );

		return Id;
	}


	/// <summary>
	/// An item leaves the list only when its RefCount reaches zero, so each AddItem needs one
	/// matching call here; an unknown id changes nothing beyond a debug assert.
	/// </summary>
	public void RemoveItem( int Id )
	{
		int				i;
		FolderItem		FI = null;
		bool			bFound = false;

		Monitor.Enter( itemList );

		for( i = 0; i < itemList.Count; i++ )
		{
			FI = (FolderItem) itemList[i];
			if( Id == FI.Id )
			{
				FI.RefCount -= 1;

				if( FI.RefCount == 0 )
				{
					// The list is dumped before RemoveAt, so the trace still shows the item;
					// DumpList2 takes the same lock again, which Monitor allows on the owning
					// thread.
					DumpList2();
					itemList.RemoveAt(i);
				}

				bFound = true;
				break;
			}
		}

		Monitor.Exit( itemList );

		if( bFound == false )
		{
			Debug.Assert( false, "CFileCalc::RemoveItem()" );
		}

		return;
	}


	public bool IsStale( int Id )
	{
		bool					bResult;
		FolderItem				FI;

		FI = FindFolderItem( Id );
		if( FI != null )
			bResult = FI.IsStale;
		else
			bResult = false;

		return bResult;
	}


	public bool InitialCalcDone( int Id )
	{
		FolderItem		FI;
		bool			bResult = false;

		FI = FindFolderItem( Id );
		if( FI != null )
			bResult = FI.InitialCalcDone;

		return bResult;
	}


	public long GetSize( int Id )
	{
		FolderItem		FI;
		long			Result = 0;

		FI = FindFolderItem( Id );
		if( FI != null )
		{
			Result = FI.Size;
		}

		return Result;
	}


	public long GetCount( int Id )
	{
		FolderItem		FI;
		long			Result = 0;

		FI = FindFolderItem( Id );
		if( FI != null )
		{
			Result = FI.Count;
		}

		return Result;
	}


	public FileAttributes GetAttributes( int Id )
	{
		FolderItem		FI;
		FileAttributes	Result = FolderItem.m_DfltSkipAttrs;

		FI = FindFolderItem( Id );
		if( FI != null )
			Result = FI.Attributes;

		return Result;
	}


	public void SetDirty( int Id, bool flag )
	{
		TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "CFileCalc::SetDirty(): {0}", flag.ToString() );

		FolderItem		FI;

		FI = FindFolderItem( Id );
		if( FI != null )
		{
			FI.Dirty = flag;
		}
	}


	/// <summary>
	/// A missing id asserts in debug builds and returns null; the item is handed out after the lock
	/// is released.
	/// </summary>
	public FolderItem FindFolderItem( int Id )
	{
		int				i;
		FolderItem		FI = null;
		bool			bFound = false;

		Monitor.Enter( itemList );

		for( i = 0; i < itemList.Count; i++ )
		{
			FI = (FolderItem) itemList[i];
			if( Id == FI.Id )
			{
				bFound = true;
				break;
			}
		}

		Monitor.Exit( itemList );

		if( bFound == false )
		{
			Debug.Assert( false, "CFileCalc::FindFolderItem()" );
			FI = null;
		}

		return FI;
	}


	/// <summary>
	/// There is no null check here, so an unknown id throws NullReferenceException.
	/// </summary>
	public void SetFileItemsEnabled( int Id, bool Flag )
	{
		FindFolderItem( Id ).FileItemsEnabled = Flag;
	}


	public bool GetFileItemsEnabled( int Id )
	{
		return FindFolderItem( Id ).FileItemsEnabled;
	}


	public ArrayList GetFileItems( int Id )
	{
		return FindFolderItem( Id ).FileItems;
	}


	/// <summary>
	/// Keeps the folder items current: each stale one is calculated again, and the list is
	/// looked at again every second, until the job is canceled.
	/// </summary>
	protected override void JobHandler()
	{
		while( !CancelRequest )
		{
			Monitor.Enter( itemList );
			// The copy lets Recalc walk the file system without holding the lock, so AddItem and
			// RemoveItem are not blocked meanwhile.
			FolderItem[]	items = (FolderItem[]) itemList.ToArray( typeof( FolderItem ) );
			Monitor.Exit( itemList );

			foreach( FolderItem FI in items )
			{
				if( CancelRequest )
					break;
				if( FI.IsStale )
					FI.Recalc();
			}
			Thread.Sleep( 1000 );
		}
	}


	// Protected and private instance methods

	protected void DumpList2()
	{
		Monitor.Enter( itemList );

		int		n = itemList.Count;
		TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Verbose, "CFileCalc::DumpList(): Count={0}", n.ToString() );

		for( int i = 0; i < itemList.Count; i++ )
		{
			FolderItem	FI = (FolderItem) itemList[i];

			FI.Dump();
		}

		Monitor.Exit( itemList );
	}
}
