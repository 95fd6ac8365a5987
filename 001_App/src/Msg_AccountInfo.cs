/*
 * Account message combining policy and branding parts, both created by the constructor so neither
 * starts null. Validity and invalidation consult only the branding part, while Dump and Equals use
 * both.
 */
using System;
using System.Text;

[Serializable]
public class Msg_AccountInfo
{
	#region "Constructor"
	public Msg_AccountInfo()
	{
		this.m_pPolicyInfo = new Msg_PolicyInfo();
		this.m_pBrandingInfo = new Msg_BrandingInfo();
	}
	#endregion

	#region "Method"

	public bool IsValid()
	{
		return m_pBrandingInfo.IsValid ();
	}
	public void Invalidate()
	{
		m_pBrandingInfo.Invalidate ();
	}
	public string Dump()
	{
		StringBuilder sb = new StringBuilder(256);
		sb.Append(string.Format("Policy={0}, Branding={1}",
			m_pPolicyInfo.Dump(),
			m_pBrandingInfo.Dump()));

		return sb.ToString();
	}
	/// <summary>
	/// Because the policy comparison always returns true, equality here depends on branding alone.
	/// </summary>
	public bool Equals(Msg_AccountInfo pOther)
	{
		bool result = false;
		if (m_pPolicyInfo.Equals (pOther.m_pPolicyInfo)&&m_pBrandingInfo.Equals (pOther.m_pBrandingInfo))
			result = true;

		return result;
	}
	#endregion

	#region "Data"

	public Msg_PolicyInfo m_pPolicyInfo;
	public Msg_BrandingInfo m_pBrandingInfo;

	#endregion
}
