// Stand-in for SmartFoxServer 2X's data classes (Sfs2X.Entities.Data, Sfs2X.Util) and the wire format the client and stubs/GameServer share.
using System.Collections.Generic;
using System.IO;

namespace Sfs2X.Util {
	/// <summary>
	/// The stub keeps only the bytes; Sfs2X's ByteArray also reads and writes typed values at a
	/// moving position.
	/// </summary>
	public class ByteArray {
		public byte[] Bytes { get; private set; }

		public ByteArray(byte[] bytes) {
			Bytes = bytes;
		}
	}

	public static class ClientDisconnectionReason {
		public const string MANUAL = "manual";
	}
}

namespace Sfs2X.Entities.Data {
	using Sfs2X.Util;

	/// <summary>
	/// Unlike Sfs2X's ISFSObject, this interface has no PutInt, PutLong or PutSFSArray, so values
	/// of those kinds can be put only through SFSObject itself.
	/// </summary>
	public interface ISFSObject {
		bool GetBool(string key);
		byte GetByte(string key);
		int GetInt(string key);
		long GetLong(string key);
		float GetFloat(string key);
		string GetUtfString(string key);
		float[] GetFloatArray(string key);
		ByteArray GetByteArray(string key);
		ISFSObject GetSFSObject(string key);
		ISFSArray GetSFSArray(string key);
		void PutBool(string key, bool value);
		void PutByte(string key, byte value);
		void PutFloat(string key, float value);
		void PutUtfString(string key, string value);
		void PutFloatArray(string key, float[] value);
		void PutByteArray(string key, ByteArray value);
		void PutSFSObject(string key, ISFSObject value);
	}

	/// <summary>
	/// Sfs2X's ISFSArray has many more getters and adders; this stub offers only Size and
	/// GetSFSObject, and adding goes through SFSArray.AddSFSObject.
	/// </summary>
	public interface ISFSArray {
		int Size();
		ISFSObject GetSFSObject(int index);
	}

	public class SFSObject : ISFSObject {
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public bool GetBool(string key) { return (bool) values[key]; }
		public byte GetByte(string key) { return (byte) values[key]; }
		public int GetInt(string key) { return (int) values[key]; }
		public long GetLong(string key) { return (long) values[key]; }
		public float GetFloat(string key) { return (float) values[key]; }
		public string GetUtfString(string key) { return (string) values[key]; }
		public float[] GetFloatArray(string key) { return (float[]) values[key]; }
		public ByteArray GetByteArray(string key) { return (ByteArray) values[key]; }
		public ISFSObject GetSFSObject(string key) { return (ISFSObject) values[key]; }
		public ISFSArray GetSFSArray(string key) { return (ISFSArray) values[key]; }
		public void PutBool(string key, bool value) { values[key] = value; }
		public void PutByte(string key, byte value) { values[key] = value; }
		public void PutInt(string key, int value) { values[key] = value; }
		public void PutLong(string key, long value) { values[key] = value; }
		public void PutFloat(string key, float value) { values[key] = value; }
		public void PutUtfString(string key, string value) { values[key] = value; }
		public void PutFloatArray(string key, float[] value) { values[key] = value; }
		public void PutByteArray(string key, ByteArray value) { values[key] = value; }
		public void PutSFSObject(string key, ISFSObject value) { values[key] = value; }
		public void PutSFSArray(string key, ISFSArray value) { values[key] = value; }
	}

	public class SFSArray : ISFSArray {
		internal readonly List<object> values = new List<object>();

		public int Size() { return values.Count; }
		public ISFSObject GetSFSObject(int index) { return (ISFSObject) values[index]; }
		public void AddSFSObject(ISFSObject value) { values.Add(value); }
	}

	// One message a frame: its length (int32, little-endian), then an SFSObject. Each value is a type
	// byte (its index in Types) and its data; strings are length-prefixed UTF-8, arrays and objects count-prefixed.
	public static class Wire {
		static readonly System.Type[] Types = { typeof(bool), typeof(byte), typeof(int), typeof(long), typeof(float),
			typeof(string), typeof(float[]), typeof(ByteArray), typeof(SFSObject), typeof(SFSArray) };

		public static void Write(Stream stream, SFSObject message) {
			var buffer = new MemoryStream();
			var writer = new BinaryWriter(buffer);
			writer.Write(0);
			WriteValue(writer, message);
			writer.Seek(0, SeekOrigin.Begin);
			writer.Write((int) buffer.Length - 4);
			writer.Flush();
			lock (stream) {
				stream.Write(buffer.GetBuffer(), 0, (int) buffer.Length);
			}
		}

		// The next message, or null when the stream has ended.
		public static SFSObject Read(Stream stream) {
			var head = new byte[4];
			if (stream.ReadAtLeast(head, 4, false) < 4) {
				return null;
			}
			var body = new byte[System.BitConverter.ToInt32(head, 0)];
			stream.ReadExactly(body);
			return (SFSObject) ReadValue(new BinaryReader(new MemoryStream(body)));
		}

		static void WriteValue(BinaryWriter writer, object value) {
			writer.Write((byte) System.Array.IndexOf(Types, value.GetType()));
			switch (value) {
				case bool b: writer.Write(b); break;
				case byte b: writer.Write(b); break;
				case int i: writer.Write(i); break;
				case long l: writer.Write(l); break;
				case float f: writer.Write(f); break;
				case string s: writer.Write(s); break;
				case float[] floats:
					writer.Write(floats.Length);
					foreach (var f in floats) writer.Write(f);
					break;
				case ByteArray bytes:
					writer.Write(bytes.Bytes.Length);
					writer.Write(bytes.Bytes);
					break;
				case SFSObject obj:
					writer.Write(obj.values.Count);
					foreach (var pair in obj.values) {
						writer.Write(pair.Key);
						WriteValue(writer, pair.Value);
					}
					break;
				case SFSArray array:
					writer.Write(array.values.Count);
					foreach (var item in array.values) WriteValue(writer, item);
					break;
			}
		}

		static object ReadValue(BinaryReader reader) {
			switch (reader.ReadByte()) {
				case 0: return reader.ReadBoolean();
				case 1: return reader.ReadByte();
				case 2: return reader.ReadInt32();
				case 3: return reader.ReadInt64();
				case 4: return reader.ReadSingle();
				case 5: return reader.ReadString();
				case 6:
					var floats = new float[reader.ReadInt32()];
					for (int i = 0; i < floats.Length; i++) floats[i] = reader.ReadSingle();
					return floats;
				case 7: return new ByteArray(reader.ReadBytes(reader.ReadInt32()));
				case 8:
					var obj = new SFSObject();
					for (int n = reader.ReadInt32(); n > 0; n--) obj.values[reader.ReadString()] = ReadValue(reader);
					return obj;
				default:
					var array = new SFSArray();
					for (int n = reader.ReadInt32(); n > 0; n--) array.values.Add(ReadValue(reader));
					return array;
			}
		}
	}
}
