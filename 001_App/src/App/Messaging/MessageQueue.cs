/*
 * Frames messages on top of the MsgQueueBase byte queue. Each message starts with a two-byte
 * little-endian command code and carries a 16-bit length at MsgHdrLenOffset, and a trailer is
 * added to that length to get the full size. PeekMsgSize reports a size only once the whole
 * message is queued. GetMsg2 pulls one message into the reused MsgBuffer, parses it into a
 * Message2 and decrypts it when it is flagged as encrypted. PutMsg2 encrypts only for the
 * TransferToMobile role, and Validate2 walks the queued messages by offset and checks each one.
 */
using System;
using System.Text;

namespace App.Messaging
{
	internal partial class MessageQueue : MsgQueueBase
	{
		// CMsgQueue - a message queue
		public QueueRole Role; // transfer direction
		public MessageEncryptor Encryptor; // message encryptor
		/// <summary>
		/// Scratch buffer for one raw message, reused across calls and only grown. GetMsg2 and
		/// Validate2 read its Length, so it must be non-null before either runs.
		/// </summary>
		protected byte[] MsgBuffer;

		public void SetRole(QueueRole b)
		{
			Role = b;
		}

		/// <summary>
		/// Reads the command code without removing it. For example, head bytes 0x34 then 0x12 give
		/// 0x1234. Throws MsgQueueException with ERR_QUEUEEMPTY when fewer than MinMsgSize bytes
		/// are queued.
		/// </summary>
		public CommandCode PeekCmd2()
		{
			if (Count() < Message2.MinMsgSize)
			{
				System.Diagnostics.Debug.Assert(false,
					"CMsgQueue::PeekCmd(): msg not ready");
				int size = Count();
				throw new MsgQueueException((ERR_CODE.ERR_QUEUEEMPTY),
					string.Format("CMsgQueue::PeekCmd(): not ready, cnt:{0}",
					size.ToString()));
			}
			byte lo = PeekByte(0);
			byte hi = PeekByte(1);
			ushort word = (ushort) ((hi << 8) | lo);
			return (CommandCode) word;
		}

		/// <summary>
		/// Returns the full size of the head message, or 0 if either the header or the complete
		/// message is not yet queued. Holding the lock keeps Count and the peeked length bytes from
		/// the same moment.
		/// </summary>
		public int PeekMsgSize()
		{
			int msgLen;
			int msgSize = 0;  lock (SyncRoot)
			{
				int queueSize = Count();
				if (queueSize >= Message2.MinMsgSize)
				{
					byte lo = PeekByte((uint) Message2.MsgHdrLenOffset);
					byte hi = PeekByte((uint) (Message2.MsgHdrLenOffset + 1));
					// The length is stored low byte first, and AddTrailerSize turns it into the
					// total number of bytes the message occupies in the queue.
					msgLen = Message2.AddTrailerSize((ushort) ((hi << 8) | lo));
					if (queueSize >= msgLen)
					{
						msgSize = msgLen;
					}
				}
			}
			return msgSize;
		}

		/// <summary>
		/// Returns 0 and leaves pMsg untouched when no message is ready. Otherwise it removes
		/// msgSize bytes and returns the message size, which after decryption is the decrypted
		/// MsgSize rather than the number of bytes taken from the queue.
		/// </summary>
		public int GetMsg2(Message2 pMsg)
		{
			// make non-blocking call
			// There must enough message for us, caller should check that
			int msgSize = GetMsgSize();
			if (msgSize > 0)
			{
				// clear previous
				pMsg.PrepareResponse();
				// have allocated buffer?
				if (msgSize > MsgBuffer.Length)
				{
					byte[] temp = new byte[msgSize];
					temp.Initialize();
					MsgBuffer = temp;
				}
				// get Msg from the queue
				Get(MsgBuffer, msgSize);
				pMsg.FromBytes(MsgBuffer);

				QTraceSwitch dbg = GetTraceSwitch();
				if (dbg.TraceEnb(QTraceLevel.Max))
				{
					TraceLog.WriteSwitch(dbg, QTraceLevel.Max,
						"CMsgQueue::GetMsg(): {0} {1}", pMsg.GetPayloadText(),
						Describe());
				}
				if (pMsg.Encrypted)
				{
					pMsg.Decrypt(Encryptor);
					// decrypted, the message size changed
					msgSize = pMsg.MsgSize;
				}
			}
			return msgSize;
		}

		/// <summary>
		/// The free-space check and the Put run under one lock, so another writer cannot take the
		/// space in between. Space is compared with the encrypted size whichever branch runs. When
		/// it is short, nothing is written and -1 is returned.
		/// </summary>
		public int PutMsg2( Message2 pMsg )
		{
			int ret = -1;
			QTraceSwitch dbg;
			try
			{
				System.Threading.Monitor.Enter(SyncRoot);
				if (FreeSpace() >= pMsg.GetEncryptedMsgSize())
				{
					dbg = GetTraceSwitch();
					if (Role == QueueRole.TransferToMobile)
					{
						Message2 pEMsg =
							pMsg.Encrypt(Encryptor);
						ret = Put(pEMsg.ToBytes());

						if (dbg.TraceEnb(QTraceLevel.Max))
						{
							TraceLog.WriteSwitch(dbg, QTraceLevel.Max,
								"CMsgQueue::PutMsg(): {0} {1}",
								Describe(),
								pEMsg.Dump(1));
						}
					}
					else
					{
						ret = Put(pMsg.ToBytes()); // from TSrv, directly allowed to Desktop
						if (dbg.TraceEnb(QTraceLevel.Max))
						{
							TraceLog.WriteSwitch(dbg, QTraceLevel.Max,
								"CMsgQueue::PutMsg(): Res:{0} {1} {2}",
								ret.ToString(),
								Describe(),
								pMsg.GetPayloadText());
						}
					}

					// A negative Put result becomes MsgQueueException ERR_QUEUEPUT. The catch
					// rethrows it unchanged, and finally releases the lock on every path.
					if (ret < 0)
					{
						System.Diagnostics.Debug.Assert(false, "CMsgQueue::PutMsg()");
						throw new MsgQueueException( ERR_CODE.ERR_QUEUEPUT, "CMsgQueue::PutMsg()" );
					}
				}
			}
			catch (MsgQueueException)
			{
				throw;
			}
			finally
			{
				System.Threading.Monitor.Exit(SyncRoot);
			}
			return ret;
		}

		/// <summary>
		/// Checks every complete message from the head, reading each one at offset msgOfst. For
		/// example, with 60 bytes holding messages of 20 and 30 bytes, it checks offsets 0 and 20.
		/// Then 10 bytes remain, and the loop exits once that falls below MinMsgSize or the next
		/// length exceeds it. A header length that IsValidMsgHdrLen rejects throws error 11256.
		/// </summary>
		protected void Validate2() // Validate the queue content
		{
			try
			{
				System.Threading.Monitor.Enter(SyncRoot);
			
				int msgLen;
				int msgOfst = 0;
				int size = Count();
				Message2 pMsg = new Message2();
				int id = 0;
				byte[] temp;
				int count;

				TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max,
					"CMsgQueue::Validate(): Entry {0}",
					Describe());
				while (size >= Message2.MinMsgSize)
				{
					byte lo = PeekByte((uint) (Message2.MsgHdrLenOffset + msgOfst));
					byte hi = PeekByte((uint) (msgOfst + Message2.MsgHdrLenOffset + 1));
					msgLen = Message2.AddTrailerSize((ushort) ((hi << 8) | lo));
					if (!Message2.IsValidMsgHdrLen((ushort) msgLen))
					{
						int byte0 = PeekAt(Head, msgOfst); // peek
						throw new MsgQueueException(11256,
							string.Format(
							"CMsgQueue::Validate(): Invalid Msg Len {0} {1} {2}",
							QueueName, id.ToString(),
							byte0.ToString()));
					}
					
					if (msgLen > size)
					{
						break; // not available
					}
					if (msgLen > MsgBuffer.Length)
					{
						temp = new byte[msgLen];
						temp.Initialize();
						MsgBuffer = temp;
					}
					// get the found msg from offset
					count = Read(MsgBuffer, msgLen, false, msgOfst);
					pMsg.FromBytes(MsgBuffer);
					StringBuilder sb = new StringBuilder(256);
					int byte1 = PeekAt(Head, msgOfst);
					sb.AppendFormat("CMsgQueue::Validate(): {0} {1} {2}", QueueName, id.ToString(), byte1.ToString());
					sb.AppendFormat(" {0}", pMsg.GetPayloadText());
					TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, sb.ToString());
					pMsg.Validate();

					id++;
					msgOfst += msgLen;
					size -= msgLen;
				}
			}
			catch (MsgQueueException)
			{
				TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, "CMsgQueue::Validate(): {0} failed.", QueueName);
				throw;
			}
			finally
			{
				System.Threading.Monitor.Exit(SyncRoot);
			}
			TraceLog.WriteSwitch(GetTraceSwitch(), QTraceLevel.Max, "CMsgQueue::Validate(): {0} passed", QueueName);
		}

		/// <summary>
		/// Only suppresses finalization; no resources are released here.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
