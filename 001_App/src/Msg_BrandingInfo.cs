using System;
using System.Text;

/// <summary>
/// The names and links an account shows in place of the defaults (see
/// BackupManager.GetAccountInfo2).
/// </summary>
[Serializable]
public class Msg_BrandingInfo
{
	#region "Constructor"

	public Msg_BrandingInfo()
	{
		Invalidate();
	}

	#endregion

	#region "Method"

	/// <summary>
	/// Valid once the account has given a title and a title bar.
	/// </summary>
	public bool IsValid()
	{
		return m_pAppTitle.Length > 0 && m_pTitleBar.Length > 0;
	}

	public void Invalidate()
	{
		m_pAppTitle = string.Empty;
		m_pTitleBar = string.Empty;
		m_pRegistrationUrl = string.Empty;
		m_pSupportUrl = string.Empty;
		m_pAboutText = string.Empty;
	}

	public bool Equals(Msg_BrandingInfo pOther)
	{
		return m_pAppTitle == pOther.m_pAppTitle
			&& m_pTitleBar == pOther.m_pTitleBar
			&& m_pRegistrationUrl == pOther.m_pRegistrationUrl
			&& m_pSupportUrl == pOther.m_pSupportUrl
			&& m_pAboutText == pOther.m_pAboutText;
	}

	public string Dump()
	{
		StringBuilder sb = new StringBuilder(256);
		sb.Append(string.Format("AppTitle:{0}, TitleBar:{1}, Registration:{2}, Support:{3}",
			m_pAppTitle, m_pTitleBar, m_pRegistrationUrl, m_pSupportUrl));

		return sb.ToString();
	}

	#endregion

	#region "Data"

	public string m_pAppTitle;
	public string m_pTitleBar;
	public string m_pRegistrationUrl;
	public string m_pSupportUrl;
	public string m_pAboutText;

	#endregion
}
