using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class QGraphics
{
	#region Enums
	public enum ScaleFactorMode
	{
		None = 0,
		Fit,
		Fill,
		Max
	}
	#endregion

	#region Class methods.
	/// <summary>
	/// Create a GDI object from the rectangle.
	/// </summary>
	/// <param name="Bounds"></param>
	/// <param name="CornerRadius"></param>
	/// <returns></returns>
	public static GraphicsPath GetRoundedRectPath(Rectangle Bounds, int CornerRadius)
	{
		int XPos = Bounds.Left;
		int YPos = Bounds.Top;
		
		int radius = CornerRadius;
		int circleDim = radius*2;

		int Width = Bounds.Width;
		int Height = Bounds.Height;

		// determine cutout rectangle of rounded rect
		int Height2 = Height - radius*2;
		int Width2 = Width - radius*2;
        
		// determine end positions for loop
		int XEndPos = XPos + Width - 1;
		int YEndPos = YPos + Height - 1;

		Rectangle corner;
		GraphicsPath pathCornRect = new GraphicsPath();
		pathCornRect.StartFigure();

		// Step 1 - Top left corner.
		int YStart = radius + (YPos+Height2) - 1;
		pathCornRect.AddLine(XPos, YStart, XPos, YStart-Height2-1);
		
		corner = new Rectangle(XPos, YPos, circleDim-1, circleDim-1);
		pathCornRect.AddArc(corner, 180, 90);

		// Step 3 - Top right corner.
		int XStart = XPos+radius;
		pathCornRect.AddLine(XStart, YPos, XPos+Width2+XStart-1, YPos);

		corner = new Rectangle(XPos+Width2, YPos, circleDim-1, circleDim-1);
		pathCornRect.AddArc(corner, 270, 90);

		// Step 5 - Bottom right corner.
		YStart = YPos+radius;
		pathCornRect.AddLine(XEndPos, YStart, XEndPos, Height2+YStart-1);

		corner = new Rectangle(XPos+Width2, YPos+Height2, circleDim-1, circleDim-1);
		pathCornRect.AddArc(corner, 0, 90);

		// Step 6 - Bottom left corner.
		XStart = XEndPos-radius; 
		pathCornRect.AddLine(XStart, YEndPos, XStart-Width2-1, YEndPos);

		corner = new Rectangle(XPos, YPos+Height2, circleDim-1, circleDim-1);
		pathCornRect.AddArc(corner, 90, 90);

		pathCornRect.CloseFigure();
		return pathCornRect;
	}

    public static Control FindChildControl(Control pControl, string pControlName)
    {
        Control pRetControl = null;
        for(int i=0;i<pControl.Controls.Count; ++i)
        {
            Control pChildControl = pControl.Controls[i];
            if (0 == String.Compare(pChildControl.Name, pControlName, true))
            {
                pRetControl = pChildControl;
                break;
            }
        }

        return pRetControl;
    }

	public static Control FindChildControlTag(Control pParentControl, string pTag)
	{
		Control pRetControl = null;
		for(int i=0;i<pParentControl.Controls.Count; ++i)
		{
			Control pChildControl = pParentControl.Controls[i];
			if (pChildControl.Tag == null)
				continue;
			string Ctrl_Tag = pChildControl.Tag.ToString();
			if (0 == String.Compare(pTag, Ctrl_Tag, true))
			{
				pRetControl = pChildControl;
				break;
			}
		}
		Debug.Assert(pRetControl != null, "QGraphics::FindChildControlTag(): child not found.");

		return pRetControl;
	}

	protected static bool IsRoundedCornersDisabled()
	{
		return false;
	}
	#endregion
}
