/*
 * Pairs a settable item count with an integer tag fixed at construction; the one-argument
 * constructor leaves the tag at 0, and Count reads and writes ItemCount directly with no range
 * check.
 */
using System;

namespace App.Messaging
{
	internal class TaggedCount
	{
		#region Public Methods
		public TaggedCount( int Count, int Tag )
		{
			ItemCount = Count;
			ItemTag = Tag;
		}
		public TaggedCount( int Count )
		{
			ItemCount = Count;
		}
		#endregion

		#region Public Properties
		public int Count
		{
			get { return ItemCount; }
			set { ItemCount = value; }
		}
		#endregion

		#region Public Misc
		public void Dispose(  )
		{
			GC.SuppressFinalize( this );
		}
		#endregion

		#region Protected Fields
		protected int ItemCount;
		protected int ItemTag;
		#endregion
	}
}
