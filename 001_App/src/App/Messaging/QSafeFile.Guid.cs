using System;

namespace App.Messaging
{
	internal partial class InProcessFile
	{
		/// <summary>
		/// The machine GUID of the session that made the file; resume records match on it.
		/// </summary>
		public String Guid
		{
			get { return this.FileGuid; }
		}
	}
}
