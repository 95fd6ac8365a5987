/*
 * Reads and writes values and subkeys under one registry key, chosen by a root hive, a base key
 * and a movable current key. Each public operation opens the key through GetRegistryKey2, which
 * creates the key when it is missing. It then makes one registry call and closes the key in a
 * finally block. If throwOnError is set, a failure becomes a RegistryException with a
 * per-operation error code. Otherwise the failure goes to the trace log and the method returns its
 * default result. ChangeKey moves the scope, so later calls act on the new key.
 */
using System;
using System.Text;
using Microsoft.Win32;

/* ------------------------------------------------------------ */

namespace App.Messaging
{
	internal class RegistryStore
	{
		/// <summary>
		/// Only RM_Machine selects HKLM; every other value, including RM_None and RM_Last, falls
		/// through to HKCU in GetRegistryKey2.
		/// </summary>
		public enum RegistryMode2 { RM_Last = 3, RM_User = 2, RM_Machine = 1, RM_None = 0 };

        protected RegistryMode2 mode;
		protected string baseKey;
	    /// <summary>
	    /// Path relative to baseKey; empty means the base key itself.
	    /// </summary>
	    protected string currentKey;
        /// <summary>
        /// Set once in the constructor and applied by every operation, including the initial open.
        /// </summary>
        protected bool throwOnError;
	    
        /// <summary>
        /// Joins with a backslash unless child is empty, in which case key comes back unchanged;
        /// here it only builds error and log text.
        /// </summary>
        public static string CombineKey(string key, string child)
        {
            string Key = key;
            if (child.Length > 0)
                Key = key + @"\" + child;

            return Key;
        }

        /* ------------------------------------------------------------ */
        
	    /// <summary>
        /// Creates a RegistryStore instance. 
        /// </summary>
        /// <remarks>
        /// pBaseKey is relative to the root key; for User mode, that means under HKCU; for Machine mode, that means under HKLM.
        /// </remarks>
        public RegistryStore(RegistryMode2 Mode, string pBaseKey, bool Throw) 
		{
			mode = Mode;
			baseKey = pBaseKey;
			// Starting empty makes the first open target the base key itself.
			currentKey = string.Empty;
			// Must be set before the validating open below, which reads it to decide between
			// throwing and logging.
			throwOnError = Throw;

			// Validate key to verify that it exists
			GetRegistryKey2(true);
		    
		}

        /* ------------------------------------------------------------ */
        
        public string Describe()
        {
            // Used only in trace messages; the current key appears only when one is set.
            StringBuilder sb = new StringBuilder(512);

            sb.Append("QRegistry");
            sb.AppendFormat(" Mode:{0}", mode.ToString());
            sb.AppendFormat(" Base:{0}", baseKey);
            if (currentKey.Length > 0)
                sb.AppendFormat(" CurKey:{0}", currentKey);

            return(sb.ToString());
        }

        /* ------------------------------------------------------------ */
        
	    // Change current scope; CurrentKey can be either added to Base (Append=true) or changed absolutely (Append=false).
	    // Then, test that key exists, and create it if it does not exist.

        public void ChangeKey(string CurrentKey, bool Reset, bool fCreate)
		{
			try
			{
			    
				// Reset true replaces the current key; false appends it after a backslash, so
				// ChangeKey("A", true) then ChangeKey("B", false) gives "A\B".
				if (Reset)
					currentKey = CurrentKey;
				else
					currentKey = currentKey + @"\" + CurrentKey;
			    
				// Opened read-only, but GetRegistryKey2 still creates the key if it does not
				// exist; the handle is closed at once.
				RegistryKey pKey = GetRegistryKey2(false);

                if (pKey != null)
					pKey.Close();
			}
			catch(Exception)
			{
				throw;
			}
		}

        /* ------------------------------------------------------------ */

        public void SetKeyValue2(QProperty pProp)
		{
		    
            RegistryKey pKey = null;
            try
            {
                // Opened writable, since SetValue needs write access.
                pKey = GetRegistryKey2(true);
            }
            catch (Exception)
            {
                throw;
            }
		    
			try
			{
				// pKey is null when opening failed in logging mode; then nothing is written.
				if (pKey != null)
                    pKey.SetValue(pProp.Name, pProp.Value);
			}
			catch(System.Exception pError)
			{
				if (throwOnError)
					throw new RegistryException(10420, string.Format("Unable to access registry key {0}.", pKey.Name), pError);
				else
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::SetKeyValue(): Exception {0} {1}", Describe(), MyAppException.DumpException(pError));
			}
			finally
			{
				if (pKey != null)
					pKey.Close();
			}
		    
		}

        /* ------------------------------------------------------------ */
        
        public string GetKeyValue2(string strValueName)
		{
		    
			RegistryKey pKey = null;
            try
            {
                pKey = GetRegistryKey2(false);
            }
            catch (Exception)
            {
                throw;
            }
		    
			string strValue;
			string strRtnValue = string.Empty;
			try
			{
				if (pKey != null)
				{
					// The value is cast to string. A missing value gives null, and the empty
					// default is returned. A value of another type raises InvalidCastException,
					// which goes to the error path.
					strValue = (string)pKey.GetValue(strValueName);
					if (strValue != null)
						strRtnValue = strValue;
				}
			}
			catch(System.Exception pError)
			{
				if (throwOnError)
					throw new RegistryException(10421, string.Format("Unable to read registry key {0}, value {1}.", pKey.Name, strValueName), pError);
				else
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::GetKeyValue(): Exception {0} {1}", Describe(), MyAppException.DumpException(pError));
			}
			finally
			{
				if (pKey != null)
					pKey.Close();
			}
		    
			// Empty string on a missing value, an unopenable key or a logged error.
			return strRtnValue;
		}

        /* ------------------------------------------------------------ */
        
        public void DeleteSubKey2(string strKeyName)
		{
		    
			RegistryKey pKey = null;
            try
            {
                pKey = GetRegistryKey2(true);
            }
            catch (Exception)
            {
                throw;
            }
		    
			try
			{
				// A missing subkey returns without error; otherwise DeleteSubKeyTree removes it
				// along with all its children.
				if ( pKey!= null )
				{
					// Key does not exist?
					if (pKey.OpenSubKey(strKeyName) == null)
						return;

					pKey.DeleteSubKeyTree(strKeyName);
				}
			}
			catch(System.Exception pError)
			{
				if (throwOnError)
					throw new RegistryException(10422, string.Format("Unable to delete registry key {0}.", CombineKey(pKey.Name, strKeyName)), pError);
				else
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::DeleteSubKey(): Exception {0} {1} {2}", CombineKey(pKey.Name, strKeyName), Describe(), MyAppException.DumpException(pError));
			}
			finally
			{
				if (pKey != null)
					pKey.Close();
			}
		    
		}

        /* ------------------------------------------------------------ */
        
        public string[] GetSubKeyNames2()
		{
		    
			RegistryKey pKey = null;
            try
            {
                pKey = GetRegistryKey2(false);
            }
            catch (Exception)
            {
                throw;
            }
		    
			// Stays null when the key could not be opened or the read failed in logging mode, so
			// callers must handle null as well as an empty array.
			string[] SubKeys = null;
			try
			{
				if(pKey!= null)
				{
					SubKeys = pKey.GetSubKeyNames();
				}
			}
			catch(System.Exception pError)
			{
				if (throwOnError)
					throw new RegistryException(10423, string.Format("Unable to read registry subkeys at {0}.", pKey.Name), pError);
				else
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::GetSubKeyNames(): Exception {0} {1}", Describe(), MyAppException.DumpException(pError));
			}
			finally
			{
				if (pKey != null)
					pKey.Close();
			}
		    
			return SubKeys;
		}

        /* ------------------------------------------------------------ */
        
        public void DeleteKeyValue2(string strValueName)
		{
		    
			RegistryKey pKey = null;
			try
			{
				pKey = GetRegistryKey2(true);
			}
			catch(Exception)
			{
				throw;
			}
			    

			try
			{
				if ( pKey!= null )
				{
					// Deleting only an existing value keeps DeleteValue's throw-if-missing flag
					// from firing.
					if (pKey.GetValue(strValueName) != null)
						pKey.DeleteValue(strValueName, true);
				}
			}
			catch(System.Exception pError)
			{
				if (throwOnError)
					throw new RegistryException(10424, string.Format("Unable to delete registry entry {0}.", CombineKey(pKey.Name, strValueName)), pError);
				else
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::DeleteKeyValue(): Exception {0} {1} {2}", CombineKey(pKey.Name, strValueName), Describe(), MyAppException.DumpException(pError));
			}
			finally
			{
				if(pKey != null)
					pKey.Close();
			}



		}

        /* ------------------------------------------------------------ */
        
        protected string BuildPath(string key)
        {
            // Example: baseKey "Base" with key "A\B" gives "Base\A\B"; an empty key gives "Base".
            string KeyPath = baseKey;
            if (key.Length > 0)
                KeyPath = KeyPath + @"\" + key;

            return KeyPath;
        }
		
		
        /* ------------------------------------------------------------ */
        
        protected RegistryKey GetRegistryKey2(bool Create)
        {
		    
			RegistryKey pKeyRoot = null;
			RegistryKey pKey = null;
			try
			{
				// The root hive is chosen again on each call from mode.
				if (mode == RegistryMode2.RM_Machine)
					pKeyRoot = Registry.LocalMachine;
				else
					pKeyRoot = Registry.CurrentUser;

				string KeyPath = BuildPath(currentKey);
				// Create only decides whether the key opens writable. A missing key is made by
				// CreateSubKey in either case, and that returns a writable key.
				pKey = pKeyRoot.OpenSubKey(KeyPath, Create);
				if (pKey == null)
					pKey = pKeyRoot.CreateSubKey(KeyPath);
			}
			catch (System.UnauthorizedAccessException pError)
			{
				// In all three handlers, the message names only the root and base key, not the
				// current key; in logging mode null is returned, and callers then skip their
				// operation.
				if (throwOnError)
				{
					string FullPath = pKeyRoot.Name + @"\" + baseKey;
					throw new RegistryException(10417, string.Format("Unable to access registry key {0}.", FullPath), pError);
				}
				else
				{
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::GetRegistryKey(): Exception {0} {1}", Describe(), MyAppException.DumpException(pError));
					pKey = null;
			    }
			}
			catch (System.Security.SecurityException pError)
			{
				if (throwOnError)
				{
					string FullPath = pKeyRoot.Name + @"\" + baseKey;
					throw new RegistryException(10418, string.Format("Unable to access registry key {0}.", FullPath), pError);
				}
				else
				{
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::GetRegistryKey(): Exception {0} {1}", Describe(), MyAppException.DumpException(pError));
					pKey = null;
			    }
			}
			catch (System.Exception pError)
			{
				if (throwOnError)
				{
					string FullPath = pKeyRoot.Name + @"\" + baseKey;
					throw new RegistryException(10419, string.Format("Unable to access registry key {0}.", FullPath), pError);
				}
				else
				{
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QRegistry::GetRegistryKey(): Exception {0} {1}", Describe(), MyAppException.DumpException(pError));
					pKey = null;
			    }
			}
		    
			return pKey;
		}
        
        /* ------------------------------------------------------------ */
	}


	/// <summary>
	/// Registry failure carrying a code, a message and an optional inner exception, passed straight
	/// to MyAppException.
	/// </summary>
	internal class RegistryException : MyAppException
	{
		public RegistryException(int ErrCode, string ErrString, Exception pException) : base(ErrCode, ErrString, pException)
		{
		}

		public RegistryException(int ErrCode, string ErrString) : base(ErrCode, ErrString)
		{
		}
	}

}
