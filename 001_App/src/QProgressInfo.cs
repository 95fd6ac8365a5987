/*
 * Holds progress counters for total, processed and touched items plus a text, and a list of
 * callbacks polled for cancellation. DoProgressCallback calls the hooks from the last added to the
 * first and stops at the first nonzero return. On that result it either returns the value or, when
 * Throw is set, throws ArchiveException. ProgressPercent is a fraction, not a percentage: 25
 * processed of 100 total gives 0.25.
 */
using System;
using System.Text;

using App.Messaging;

public class QProgressInfo
{
	public delegate int QProgressCallback(QProgressInfo pProgressInfo);
	protected int Status;
	protected string ProgressText;
	protected FileStsItem TotalItem;
	protected FileStsItem ProcessedItem;
	protected FileStsItem TouchedItem;
	protected System.Collections.ArrayList Hooks;

	/// <summary>
	/// Unlike AddHook, this stores the callback even if it is null. DoProgressCallback skips null
	/// entries.
	/// </summary>
	public QProgressInfo(QProgressCallback pCallback)
	{
		Initialize();
		// after Init:
		Hooks.Add(pCallback);
	}

	public QProgressInfo()
	{
		Initialize();
	}

	public string Dump()
	{
		StringBuilder sb = new StringBuilder(256);
		sb.Append("QProgressInfo");
		sb.AppendFormat(" ProgressStr:{0}", ProgressText);
		sb.AppendFormat(" Total:{0}", TotalItem.Dump());
		sb.AppendFormat(" Processed:{0}", ProcessedItem.Dump());
		return sb.ToString();
	}

	public void AddHook(QProgressCallback pCallback)
	{
		System.Diagnostics.Debug.Assert(pCallback != null,
			"QProgressInfo::AddHook()" );
		if (pCallback != null)
		{
			Hooks.Add(pCallback);
		}
	}

	/// <summary>
	/// Matches by reference, so the same delegate instance given to AddHook must be passed. Only
	/// the most recently added match is removed.
	/// </summary>
	public void RemoveHook(QProgressCallback pCallback)
	{
		if (pCallback != null)
		{
			for (int i = Hooks.Count - 1; i >= 0; i--)
			{
				if (ReferenceEquals(pCallback, this[i]))
				{
					Hooks.RemoveAt(i);
					break;
				}
			}
		}
	}

	public int DoProgressCallback(bool Throw)
	{
		int progress = 0;
		// callback on all hooks:
		for (int i = Hooks.Count - 1; i >= 0; i--)
		{
			QProgressCallback callback = this[i];
			if (callback != null)
			{
				progress = callback(this);
				if (progress != 0)
				{
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Info,
						"QProgressInfo::DoProgressCallback(): canceling.");
					if (Throw)
					{
						throw new ArchiveException();
					}
					break;
				}
			}
		}
		return progress;
	}

	public int CheckCancel(bool Throw)
	{
		return DoProgressCallback(Throw);
	}

	// Helpers:
	protected void Initialize()
	{
		Hooks = new System.Collections.ArrayList();
		Status = -1;
		ProgressText = string.Empty;
		TotalItem = new FileStsItem();
		ProcessedItem = new FileStsItem();
		TouchedItem = new FileStsItem();
	}
	// access:
	public bool Done
	{
		get
		{
			// Initialize sets Status to -1, so Done is false until Status becomes non-negative.
			return (Status >= 0);
		}
	}

	public string ProgressStr
	{
		get
		{
			return ProgressText;
		}
		set
		{
			ProgressText = value;
		}
	}
	public FileStsItem Total
	{
		get
		{
			return TotalItem;
		}
		set
		{
			TotalItem = value;
		}
	}
	public FileStsItem Processed
	{
		get
		{
			return ProcessedItem;
		}
		set
		{
			ProcessedItem = value;
		}
	}
	public FileStsItem Touched
	{
		get
		{
			return TouchedItem;
		}
		set
		{
			TouchedItem = value;
		}
	}
	public double ProgressPercent
	{
		get
		{
			double percent;
			// A zero total yields 0.0 instead of dividing by zero.
			if (TotalItem.Count != 0)
			{
				percent = (double)ProcessedItem.Count / (double)TotalItem.Count;
			}
			else
			{
				percent = 0.0;
			}
			return percent;
		}
	}

	// CallbackItem C#  emulation
	[System.Runtime.CompilerServices.IndexerName("CallbackItem")]
	protected QProgressCallback this[int index]
	{
		get
		{
			// Throws MyAppException ERR_OUTOFRANGE for any index that CMath.InRange rejects
			// against 0 and Hooks.Count.
			if (!CMath.InRange(index, 0, Hooks.Count))
			{
				throw new MyAppException(ERR_CODE.ERR_OUTOFRANGE, 
					"QProgressInfo::get_CallbackItem(): out of range");
			}
			return (QProgressCallback) Hooks[index];
		}
	}
	/// <summary>
	/// Only suppresses finalization.
	/// </summary>
	public void __dtor()
	{
		GC.SuppressFinalize(this);
	}
}
