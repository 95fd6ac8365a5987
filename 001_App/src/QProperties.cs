using System;
using System.Collections;

/// <summary>
/// A name and its value, as written to the registry.
/// </summary>
public class QProperty
{
	public string Name;
	public string Value;

	public QProperty(string pName, string pValue)
	{
		Name	= pName;
		Value	= pValue;
	}
}

/// <summary>
/// Name/value pairs in the order they were added; the parameters of the generic dialogs and
/// the record of the exporter.
/// </summary>
public class QProperties
{
	protected ArrayList props = new ArrayList();

	public int Count
	{
		get { return props.Count; }
	}

	public void Add(string pName, string pValue)
	{
		props.Add(new QProperty(pName, pValue));
	}

	public void AddInt(string pName, int Value)
	{
		Add(pName, Value.ToString());
	}

	public void AddInt64(string pName, long Value)
	{
		Add(pName, Value.ToString());
	}

	protected QProperty Find(string pName)
	{
		foreach (QProperty p in props)
		{
			if (p.Name == pName)
				return p;
		}
		return null;
	}

	public bool Exists(string pName)
	{
		return Find(pName) != null;
	}

	/// <summary>
	/// Sets the value of the named property, adding it when it is not there yet.
	/// </summary>
	public void SetAt(string pName, string pValue)
	{
		QProperty p = Find(pName);
		if (p == null)
			Add(pName, pValue);
		else
			p.Value = pValue;
	}

	public void SetAt(string pName, long Value)
	{
		SetAt(pName, Value.ToString());
	}

	/// <summary>
	/// Empties every value and keeps the names.
	/// </summary>
	public void ClearValues()
	{
		foreach (QProperty p in props)
			p.Value = string.Empty;
	}

	public string get_NameAt(int Index)
	{
		return ((QProperty)props[Index]).Name;
	}

	public string get_ValueAt(int Index)
	{
		return ((QProperty)props[Index]).Value;
	}

	public string get_Value(string pName)
	{
		QProperty p = Find(pName);
		return p == null ? null : p.Value;
	}
}
