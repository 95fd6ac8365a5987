/*
 * Loads text by key from the "resources" resource set of the executing assembly, building a new
 * ResourceManager on each call.
 */
using System.Resources;
using System.Reflection;
using System.Windows.Forms;

namespace App.Messaging
{
    internal class ResourceLookup
    {
        private string m_sText;

        public static string GetResourceString(string key)
        {
            return new ResourceManager("resources", Assembly.GetExecutingAssembly()).GetString(key);
        }
    }

}
