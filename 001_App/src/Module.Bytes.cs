using System;

internal partial class Module
{
	/// <summary>
	/// my_obj in BinaryFormatter form, exactly as long as the serialized data.
	/// </summary>
	public static byte[] SerializeToBytes(Object my_obj)
	{
		System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		System.IO.MemoryStream ms=new System.IO.MemoryStream();
		bf.Serialize(ms,my_obj);
		return ms.ToArray();
	}

	public static object DeserializeFromBytes(byte[] source)
	{
		return Deserialize(source, 0);
	}
}
