/*
 * Holds a three-way flag (true, false or undefined) and converts it to and from the text "true",
 * "false" and "Undefined". XML serialization sees only Value, because TriState and State are
 * marked XmlIgnore. GetState collapses the flag to a bool, using a fallback the caller supplies.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;


/// <summary>
/// Wrapper class to provide serialization etc for states
/// </summary>
namespace QUtils
{
    [Serializable()]
    public struct QTriState
    {

        private TriStates stateValue;


        public QTriState([MarshalAs(UnmanagedType.U1)] bool Flag)
            : this()
        {
            this.State = Flag;
        }

        public QTriState(TriStates st)
            : this()
        {
            this.TriState = st;
        }

        public QTriState()
        {
            this.stateValue = TriStates.Undefined;
        }


        /// <summary>
        ///  ToString is normal for .NET
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Value;
        }//ToString()


        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetState([MarshalAs(UnmanagedType.U1)] bool Default)
        {
            bool br;
            // Any state other than True or False, Undefined included, yields Default. For example,
            // an Undefined state with GetState(true) returns true.
            switch (this.stateValue)
            {
                case TriStates.False:
                    br = false; break;
                case TriStates.True:
                    br = true; break;
                default:
                    br = Default; break;
            }
            return br;

        }// GetState()


        public string Value
        {
            get
            {
                string s;
                switch (this.stateValue)
                {
                    // Any state that is neither True nor False prints as "Undefined", so reading
                    // Value and writing it back turns such a state into Undefined.
                    default:
                        s = "Undefined"; break;
                    case TriStates.True:
                        s = "true"; break;
                    case TriStates.False:
                        s = "false"; break;
                }
                return s;
            }
            set
            {
                // Matching ignores case, so "TRUE" sets True. Text that matches none of the three,
                // null included, leaves the current state unchanged instead of throwing.
                if (String.Compare(value, "Undefined", true) == 0)
                {
                    this.stateValue = TriStates.Undefined;
                }
                else if (String.Compare(value, "true", true) == 0)
                {
                    this.stateValue = TriStates.True;
                }
                else if (String.Compare(value, "false", true) == 0)
                {
                    this.stateValue = TriStates.False;
                }
            }// set
        }// Value()


        [XmlIgnore]
        public TriStates TriState
        {
            get { return this.stateValue; }
            set { stateValue = value; }
        }

        /// <summary>
        /// State has a setter and no getter, so code that needs the flag as a bool reads it through
        /// GetState.
        /// </summary>
        [XmlIgnore]
        public bool State
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (value)
                    this.stateValue = TriStates.True;
                else
                    this.stateValue = TriStates.False;
            }
        }

    }// QTriState
}// namespace
