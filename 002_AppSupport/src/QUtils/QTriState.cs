/*
 * Three-valued flag (True, False or Undefined) that serializes through Value as one of three table
 * strings. GetState collapses it to a bool, with a caller-supplied fallback for Undefined.
 */
namespace QUtils
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using AppSupport;

	#region public struct QTriState
	[Serializable]
	public struct QTriState
	{
		private TriStates		currentState;
		[XmlIgnore] public TriStates TriState{ get { return currentState; } set { currentState = value; } }
		/// <summary>
		/// Write-only; maps a bool to True or False and can never set Undefined.
		/// </summary>
		[XmlIgnore] public bool State { set { if ( value ) currentState = TriStates.True; else currentState = TriStates.False; } }


		public QTriState( [MarshalAs(UnmanagedType.U1)] bool Flag ) : this() { State = Flag; }
		public QTriState( TriStates st ) : this() { TriState = st; }
		public QTriState() { currentState = TriStates.Undefined; }

		public override string ToString(){ return Value; }


		/// <summary>
		/// Returns Default for Undefined or for any state other than True and False.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetState( [MarshalAs(UnmanagedType.U1)] bool Default )
		{
			switch( currentState )
			{
				case TriStates.False:
					return false;
				case TriStates.True:
					return true;
				default:
					return Default;
			}
		}

		public string Value
		{
			get
			{
				switch( currentState )
				{
					case TriStates.False: return StringTable.DecodeText15820Len10();
					case TriStates.True: return StringTable.DecodeText5196Len8();
					default: return StringTable.DecodeText13722Len18();
				}
			}

			set
			{
				// The comparison ignores case; text matching none of the three strings leaves the
				// current state unchanged.
				if ( String.Compare( value, StringTable.DecodeText13722Len18(), true ) == 0 )
					currentState = TriStates.Undefined;
				else if ( String.Compare( value, StringTable.DecodeText5196Len8(), true ) == 0 )
					currentState = TriStates.True;
				else if ( String.Compare( value, StringTable.DecodeText15820Len10(), true ) == 0 )
					currentState = TriStates.False;
			}
		}
	}
	#endregion // QTriState
}
