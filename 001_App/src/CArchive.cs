using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms; // TreeNode
using App.Messaging;

/// <summary>
/// A TreeNode tree of FileHeaders with a case-insensitive index of folder nodes by full path; file
/// count and size are tallied as files are added.
/// </summary>
public class CArchive
{
	public delegate TreeTraverseResult 
		TraverseTreeCallbackDelegate(TreeNode pNode, Object pParams );

	public enum TreeTraverseResult
	{
		TTR_Continue = 0,
		TTR_NoDescend = 1,
		TTR_Halt = 2

	} // End enum TreeTraverseResult


	protected TreeNode root;

	protected Hashtable folderNodes;

	// AlbeTec Stats
	protected FileStsItem stats;


	/// <summary>
	/// Walks breadth first. TTR_NoDescend skips the node's children, and TTR_Halt ends the whole
	/// walk at once.
	/// </summary>
	public static void TraverseTree(TreeNode pRootNode, 
		TraverseTreeCallbackDelegate pCallback, Object pParams )
	{
		TreeNode pNode;

		// Breadth first walk.
		// Initialize the Queue.
		Queue pQ = new Queue();
		pQ.Enqueue(pRootNode);

		while (pQ.Count > 0)
		{
			// Get next node
			pNode = (TreeNode) pQ.Dequeue();

			// Assert if root FileHeader.pFileName blank (Only allow for the root node).
			FileHeader pFH = GetFileHeader(pNode);

			// Every node's Tag must be a FileHeader.
			Debug.Assert(pFH != null, "CArchive::TraverseTree()");

			// A blank node is not passed to the callback, but its children are walked.
			if (pFH.pFileName.Length != 0)
			{ 
				// Call Back User with current node.
				TreeTraverseResult Result = pCallback(pNode, pParams);
				switch (Result)
				{
					case TreeTraverseResult.TTR_Continue: break;
					case TreeTraverseResult.TTR_Halt:     return;
					// TTR_NoDescend, or any other value, moves to the next queued node without
					// enqueuing its children.
					default:                              continue;
				}
			}


			// Append all child nodes to end of Q.
			for (int LoopIdx = 0; LoopIdx < pNode.Nodes.Count; LoopIdx++)
			{
				pQ.Enqueue(pNode.Nodes[LoopIdx]);
			}
		}
	} // End TraverseTree()


	public static FileHeader GetFileHeader(TreeNode pNode)
	{
		// Throws InvalidCastException if the Tag holds something other than a FileHeader.
		return (FileHeader) pNode.Tag;
	}

	/// <summary>
	/// Indexes every named node in the given tree by path, including files; a duplicate path throws
	/// ArgumentException from Hashtable.Add.
	/// </summary>
	public CArchive(TreeNode pRootNode)
	{
		InitializeState();
		root = pRootNode;

		TraverseTreeCallbackDelegate pCD;
		pCD = new TraverseTreeCallbackDelegate(RegisterFolderNode);
		TraverseTree(root, pCD, null);
	}

	public CArchive()
	{
		InitializeState();
	}

	/// <summary>
	/// InitializeState replaces the root, index and stats, so any earlier RootNode reference no
	/// longer belongs to this archive.
	/// </summary>
	public void Clear()
	{
		folderNodes.Clear();
		InitializeState();
		} //End Clear()


	/// <summary>
	/// The parent folder must exist or be creatable before the node is linked. If none is found,
	/// the node keeps its header but stays out of the tree.
	/// </summary>
	public void AddNode(FileHeader pFileSts)
	{
		try
		{
			// Add node to root TreeNode object, and the node index.
			String FName = pFileSts.pFileName;
			TreeNode pNode = new TreeNode(CPath.GetFileName(pFileSts.pFileName));

			// This also adds missing parent folders to the folder index.
			TreeNode Parent = FindOrCreateParentNode( FName, pFileSts, true );

			if( Parent != null )
			{
				Parent.Nodes.Add(pNode);
			}
			else
			{
				Debug.Assert(false, String.Format("CArchive::AddNode(): failed to find parent node for {0}.", FName)); 
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Warning, "CArchive::AddNode() failed to find parent node for {0}.", FName); 
			}

			// Store the FileHeader in the nodes tag.
			pNode.Tag = pFileSts;

			// Index the node if this FileHeader represents a folder, else update the Archive.FileStats.
			if ((pFileSts.Attributes & (UInt32) UFileAttrs.FILE_ATTRIBUTE_DIRECTORY) != 0)
			{
				// Folder keys must carry no trailing backslash or they would not match the paths
				// built by FindOrCreateParentNode.
				Debug.Assert(FName[FName.Length - 1] != '\\', "CArchive::AddNode()");

				String Key = FName.ToLower();

				// A duplicate folder is logged; the earlier node stays in the tree and index and
				// takes this FileHeader, and the new node is unlinked.
				if (folderNodes.Contains(Key))
				{
					TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Warning, "CArchive::AddNode() Key {0} already exists. {1}", Key, pFileSts.Dump());
					if (Parent != null)
					{
						Parent.Nodes.Remove(pNode);
					}
					((TreeNode)folderNodes[Key]).Tag = pFileSts;
				}
				else
				{
					folderNodes[Key] = pNode;
				}
			}
			else
			{
				stats.Count++;
				stats.Size += (Int64) pFileSts.FileSize;
			}
		} // End try
		catch (Exception E)
		{
			// Any failure, including a null header, is rethrown as error 4700 with the original as
			// inner exception.
			throw new MyAppException(4700, String.Format("Error constructing archive for item {0}", pFileSts.pFileName), E);
		}		
	}

	/// <summary>
	/// Returns a new archive holding this archive's items plus those of pArchive2 not already
	/// present; both inputs are left unchanged and share their FileHeaders with the result.
	/// </summary>
	public CArchive Join(CArchive pArchive2)
	{
		CArchive pArchive3 = new CArchive();
		
		// Clone this archive into the new one.
		OrphanCallbackParams pOCP = new OrphanCallbackParams(pArchive3, null);
		TraverseTreeCallbackDelegate pCD;
		pCD = new TraverseTreeCallbackDelegate(TreeTraverseCallback_CloneTree);
		TraverseTree(RootNode, pCD, pOCP);
		
		// Add the nodes of Archive2 that are missing
		pCD = new TraverseTreeCallbackDelegate(TreeTraverseCallback_Add);
		// Runs after the clone, so FindNode sees all of this archive's items and skips duplicates.
		TraverseTree(pArchive2.RootNode, pCD, pOCP);

		return pArchive3;
	}

	public TreeTraverseResult TreeTraverseCallback_CloneTree(TreeNode pNode, Object pParams)
	{
		CArchive pArchive = ((OrphanCallbackParams)pParams).m_pArchive;

		FileHeader pFH = GetFileHeader(pNode);
		pArchive.AddNode(pFH);

		return TreeTraverseResult.TTR_Continue;
	}


	public TreeTraverseResult TreeTraverseCallback_Add(TreeNode pNode, Object pParams)
	{
		CArchive pArchive = ((OrphanCallbackParams)pParams).m_pArchive;

		FileHeader pFH = GetFileHeader(pNode);

		if (pArchive.FindNode(pFH) == null)
		{
			pArchive.AddNode(pFH);
		}

		return TreeTraverseResult.TTR_Continue;
	}

	/// <summary>
	/// Prunes leaf file nodes from a deep copy, then reindexes it; the walk removes the first child
	/// with a matching name, so one file per visit is dropped.
	/// </summary>
	public CArchive BuildFolderTree()
	{
		TreeNode pRoot = (TreeNode) root.Clone();
		TraverseTreeCallbackDelegate pCD;
		pCD = new TraverseTreeCallbackDelegate(PruneDuplicateFiles);
		TraverseTree(pRoot, pCD, null);

		CArchive pArchive = new CArchive(pRoot);
		return pArchive;
	}

	public TreeNode FindFolderNode(String pNodeName)
	{
		TreeNode pFoundNode = null;

		try
		{
			String FName = pNodeName;

			// An empty name means the root.
			if(pNodeName.Length > 0)
			{
				if(folderNodes.Contains(pNodeName.ToLower()))
				{
					pFoundNode = (TreeNode)folderNodes[pNodeName.ToLower()];
				}
			}
			else
			{
				pFoundNode = root;
			}
		} // End try
		catch (NullReferenceException )
		{
			Debug.Assert(false, "CArchive::FindFolderNode()");
			throw;  
		}

		return pFoundNode;
	} // End TreeNode FindFolderNode()


	/// <summary>
	/// Folders are looked up in the index. Files are searched linearly among the children of their
	/// parent, without creating missing folders.
	/// </summary>
	public TreeNode FindNode(FileHeader pFileHeader)
	{
		TreeNode pFoundNode = null;

		if(pFileHeader.IsDir)
		{
			pFoundNode = FindFolderNode(pFileHeader.pFileName);
		}
		else
		{
			TreeNode pFolder = FindOrCreateParentNode(pFileHeader.pFileName, pFileHeader, false);

			if(pFolder != null)
			{
				foreach(TreeNode pNode in pFolder.Nodes)
				{
					FileHeader pFH = GetFileHeader(pNode);
					if(pFileHeader.Equals(pFH))
					{
						pFoundNode = pNode;
						break;
					}
				}
			}
		}

		return pFoundNode;
	}


	/// <summary>
	/// Collects list entries absent from this archive into a new archive, tagging each with 1.
	/// </summary>
	public CArchive BuildMissingArchiveItemsTree(BackupFileList pBFL)
	{
		CArchive pArchive = new CArchive();
		
		for(int LoopIdx = 0; LoopIdx < pBFL.Count; LoopIdx++)
		{
			FileHeader pFileSts = new FileHeader(pBFL[LoopIdx].m_pFileItem);

			if(FindNode(pFileSts) == null)
			{
				// Mark as a new file backup
				pFileSts.Tag = 1;
				
				pArchive.AddNode(pFileSts);
			}
		}

		return pArchive;
	} // End  CArchive BuildMissingArchiveItemsTree()

	/// <summary>
	/// Collects archived files, not folders, whose path is not in pBFL.
	/// </summary>
	public CArchive BuildOrphanedArchiveItemsTree(BackupFileList pBFL)
	{
		CArchive pOrphanCAD;
		TraverseTreeCallbackDelegate pCD;
		pCD = new TraverseTreeCallbackDelegate(CollectOrphanedFiles);
		pOrphanCAD = new CArchive();
		OrphanCallbackParams pOCP = new OrphanCallbackParams(pOrphanCAD, pBFL);
		TraverseTree(RootNode, pCD, pOCP);
		return pOrphanCAD;

	} // End CArchive BuildOrphanedArchiveItemsTree()

	protected void InitializeState()
	{
		folderNodes = new Hashtable();

		// The root is given an empty-named header so the traversal skips it.
		root = new TreeNode("My Archive");

		FileHeader pFH = new FileHeader(string.Empty);

		// Just incase the tag is expected to be a file header.
		root.Tag = pFH;

		stats = new FileStsItem();
	}

	// Helper method used to build the folder index (a hash). 
	// TreeNode pNode is current traversed node.
	protected TreeTraverseResult RegisterFolderNode(TreeNode pNode, Object pParams)
	{
		// Add node to node index.
		FileHeader pFH = GetFileHeader(pNode);

		folderNodes.Add(pFH.pFileName.ToLower(), pNode);

		return TreeTraverseResult.TTR_Continue;
	} // End RegisterFolderNode()


	/// <summary>
	/// With CreatePath set, builds every missing folder from the top down. The result is null when
	/// the parent already has some indexed ancestors but is not itself indexed and nothing new is
	/// created.
	/// </summary>
	protected TreeNode FindOrCreateParentNode(String NodeName, FileHeader pFileHeader, Boolean CreatePath)
	{
		TreeNode pParent = null;

		try
		{
			String ParentName = CPath.GetPath(NodeName);
			if( ParentName.Length > 0)
			{
				if(folderNodes.Contains(ParentName.ToLower()))
				{
					pParent = (TreeNode)folderNodes[ParentName.ToLower()];
				}
				else if(CreatePath)
				{
					char[] pDelim = new char[Module.UMAX_PATH];
					pDelim.Initialize();
					pDelim[0] = '\\';
					pDelim[1] = '/';

					TreeNode pCurNode;
					String[] pPathAry;
					String TmpStr;

					// A UNC path is split after its leading "\\" and the prefix is put back on the
					// server part, e.g. \\srv\share\a gives "\\srv", "share", "a".
					if(CPath.IsUncPath(ParentName))
					{
						TmpStr = ParentName;
						pPathAry = ParentName.Substring(2).Split(pDelim);
						pPathAry[0] = ParentName.Substring(0, 2) + pPathAry[0];
					}
					else
					{
						TmpStr = ParentName;
						pPathAry = ParentName.Split(pDelim, StringSplitOptions.RemoveEmptyEntries);
					}

					pCurNode = root;
					ParentName = String.Empty;

					for (int Idx = 0; Idx < pPathAry.Length; Idx++)
					{
						// The folder's name is the path up to this part, with the separators it has,
						// '\' or '/'.
						ParentName = TmpStr.Substring(0, TmpStr.IndexOf(pPathAry[Idx], ParentName.Length, StringComparison.Ordinal) + pPathAry[Idx].Length);

						if(!folderNodes.Contains(ParentName.ToLower()))
						{
							// Create missing node.
							TreeNode pNode = new TreeNode(CPath.GetFileName(ParentName));
							FileHeader pNodeFileHeader = new FileHeader();
							pNodeFileHeader.Attributes = (uint)UFileAttrs.FILE_ATTRIBUTE_DIRECTORY;
							pNodeFileHeader.FileSize = 0;
							// Created folders borrow the time of the item being added.
							pNodeFileHeader.FileTimeUtc = pFileHeader.FileTimeUtc;
							pNodeFileHeader.pFileName = ParentName;
							pNode.Tag = pNodeFileHeader;
							pCurNode.Nodes.Add(pNode);

							// Add node to node index.
							folderNodes.Add(ParentName.ToLower(), pNode );

							pCurNode = pNode;
							// The deepest folder created becomes the parent.
							pParent = pNode;
						}
						else
						{
							pCurNode = (TreeNode)folderNodes[ParentName.ToLower()];
						}
					} // End for (int Idx = 0; Idx < pPathAry.Length; Idx++)
 				} // ElseIf CreatePath
			}
			else
			{
				pParent = root;
			}
		} // End try
		catch (NullReferenceException )
		{
			Debug.Assert(false, "CArchive::FindParentNode()");
			throw;  
		}

		return pParent;

	} // End FindOrCreateParentNode()


	/// <summary>
	/// Runs on a cloned tree. The removal changes the parent's Nodes while the walk still holds
	/// queued siblings.
	/// </summary>
	protected TreeTraverseResult PruneDuplicateFiles(TreeNode pNode, Object pParams)
	{
		TreeTraverseResult Result = TreeTraverseResult.TTR_Continue;

		if ( pNode.Nodes.Count == 0 )
		{
			FileHeader pFH = GetFileHeader(pNode);

			if ( pFH.IsDir == false )
			{
				// When a file node is found get the parent of it
				// and remove the first node with the same name
				// out of the folder.
				if ( pNode.Parent != null )
				{
					TreeNode pParent = pNode.Parent;

					for ( int Idx = 0; Idx < pParent.Nodes.Count; Idx++ )
					{
						FileHeader pSchFH = GetFileHeader(pParent.Nodes[Idx]);

						if ( pFH.Equals(pSchFH) )
						{
							// found the node matching this one, remove it.
							pParent.Nodes.RemoveAt(Idx);

							// Break out and dont traverse 
							break;
						}
					}

					// Do not descend below the removed file node.
					Result = TreeTraverseResult.TTR_NoDescend;
				}
			}
			else
			{
				// The node is a folder. Continue dont delete it.
				// Result is already TTR_Continue
			}
		}

		return Result;

	} // End PruneDuplicateFiles()


	protected TreeTraverseResult CollectOrphanedFiles(TreeNode pNode, Object pParams)
	{
		FileHeader pFileSts;
		BackupFileList pBFL;

		pBFL = ((OrphanCallbackParams)pParams).m_pBFL;
		pFileSts = GetFileHeader(pNode);

		// Only Add files.
		if ((pFileSts.IsDir == false) &&
			(pBFL.GetItem(pFileSts.pFileName) == null))
		{
			((OrphanCallbackParams)pParams).m_pArchive.AddNode(pFileSts);
		} 		
		
		return TreeTraverseResult.TTR_Continue;
	}


	public class OrphanCallbackParams
	{
		public BackupFileList	m_pBFL;
		public CArchive		    m_pArchive;
	
		public OrphanCallbackParams(CArchive pArchive, BackupFileList pBFL)
		{
			m_pArchive = pArchive;
			m_pBFL = pBFL;
		} // End OrphanCallbackParams()

	} // End class OrphanCallbackParams

	public TreeNode RootNode
	{
		get
		{
			return root;
		}
	} // End TreeNode RootNode

	public FileStsItem FileStats
	{
		get 
		{ 
			return stats;
		}
	} // End FileStats
} // End class CArchive
