namespace AppSupport
{
	using System;
	using App.Messaging;

	/// <summary>
	/// Header set-up and body coding of MessageBuffer. The header layout is Message2's
	/// (App.Messaging.MsgHeaderType); bodies are XML under the root element named by the key,
	/// as Message2 codes them.
	/// </summary>
	internal partial class MessageBuffer
	{
		private static int s_Sequence = 1;

		/// <summary>
		/// Clears the header for a new command: empty body, no session, the protocol version and
		/// the next sequence number.
		/// </summary>
		public unsafe void InitCmd()
		{
			byte* hdr = (byte*)this.RawMessage;
			for (int i = 0; i < 32; i++)
			{
				hdr[i] = 0;
			}
			*(int*)(hdr + 4) = 24;
			*(int*)(hdr + 12) = -1;
			*(ushort*)(hdr + 18) = (ushort)ProtocolVersion;
			*(int*)(hdr + 20) = System.Threading.Interlocked.Increment(ref s_Sequence);
			*(uint*)(hdr + 28) = 0xF000F000;
		}

		protected void Serialize(string id, object pObj)
		{
			byte[] body = Message2.ToXmlBytes(id, pObj);
			this.WriteBody(body, body.Length);
		}

		protected object Deserialize(string id)
		{
			byte[] body = this.ReadBody();
			return Message2.FromXmlBytes(id, body, 0, body.Length);
		}
	}
}
