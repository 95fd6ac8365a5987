/*
 * Policy message holding only a bandwidth setting, serialized as element Bandwidth; Equals returns
 * true for any argument and Dump returns an empty string.
 */
using System;
using System.Text;

[Serializable]
public class Msg_PolicyInfo 
{
	#region "Constructor"

	public Msg_PolicyInfo()
	{
		this.m_pBwSetting = new BwSetting();
	}

	#endregion

	#region "Method"

	public bool Equals(Msg_PolicyInfo pOther)
	{
		bool result = false;

		result = true;

		return result;
	}
	public string Dump()
	{
		StringBuilder sb = new StringBuilder(256);

		return sb.ToString();
	}
	#endregion

	#region "Data"

	[System.Xml.Serialization.XmlElement("Bandwidth")]
	public BwSetting m_pBwSetting;

	#endregion
}
