using System.Resources;
using System.Windows.Forms;

namespace App.Messaging
{
    /// <summary>
    /// Holds a key character.
    /// </summary>
    internal class KeyCharHolder
    {
        public char KeyChar;

        public KeyCharHolder()
        {
        }
    }
}
