// Replacement of the OSC.NET library: an OSC 1.0 receiver (UDP on the loopback) decoding messages and bundles.
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace OSC.NET
{
	public abstract class OSCPacket
	{
		protected ArrayList values = new ArrayList();
		public string Address;
		public ArrayList Values { get { return values; } }
		public abstract bool IsBundle();

		public static OSCPacket Unpack(byte[] data) { int i = 0; return Unpack(data, ref i, data.Length); }

		static OSCPacket Unpack(byte[] d, ref int i, int end)
		{
			string address = ReadString(d, ref i);
			if (address == "#bundle")
			{
				var bundle = new OSCBundle { TimeTag = (ulong)ReadInt(d, ref i) << 32 | (uint)ReadInt(d, ref i) };
				while (i < end)
				{
					int size = ReadInt(d, ref i), next = i + size;
					bundle.values.Add(Unpack(d, ref i, next));
					i = next;
				}
				return bundle;
			}
			var msg = new OSCMessage { Address = address };
			if (i >= end) return msg;
			string tags = ReadString(d, ref i);
			for (int t = 1; t < tags.Length; t++)
			{
				switch (tags[t])
				{
					case 'i': msg.values.Add(ReadInt(d, ref i)); break;
					case 'f': msg.values.Add(BitConverter.Int32BitsToSingle(ReadInt(d, ref i))); break;
					case 's': msg.values.Add(ReadString(d, ref i)); break;
					case 'b':
						int len = ReadInt(d, ref i);
						var blob = new byte[len];
						Array.Copy(d, i, blob, 0, len);
						i += (len + 3) & ~3;
						msg.values.Add(blob);
						break;
					default: throw new FormatException("OSC type tag not supported: " + tags[t]);
				}
			}
			return msg;
		}

		static int ReadInt(byte[] d, ref int i)
		{
			int v = d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
			i += 4;
			return v;
		}

		static string ReadString(byte[] d, ref int i)
		{
			int e = Array.IndexOf(d, (byte)0, i);
			if (e < 0) throw new FormatException("OSC string not terminated");
			string s = Encoding.ASCII.GetString(d, i, e - i);
			i = (e + 4) & ~3;
			return s;
		}
	}

	public class OSCMessage : OSCPacket
	{
		public override bool IsBundle() { return false; }
	}

	public class OSCBundle : OSCPacket
	{
		public ulong TimeTag;
		public override bool IsBundle() { return true; }
	}

	public class OSCReceiver
	{
		UdpClient udp;

		public OSCReceiver(int port) { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)); }

		public OSCPacket Receive()
		{
			// The receiving thread ends with the player, as a native player's threads do.
			System.Threading.Thread.CurrentThread.IsBackground = true;
			IPEndPoint from = null;
			byte[] data = udp.Receive(ref from);
			return data.Length == 0 ? null : OSCPacket.Unpack(data);
		}

		public void Close() { udp.Close(); }
	}
}
