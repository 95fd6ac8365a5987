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
		pathCornRect.AddLine(XStart, YPos, Width2+XStart-1, YPos);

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

	/// <summary>
	/// A copy of the picture scaled for a box of the given size, keeping its proportions: Fit
	/// shows the whole picture inside the box, Fill covers the box and crops what is over, None
	/// keeps the picture's own size. The file is read into memory, so it is not kept locked.
	/// </summary>
	public static Image GetThumbnailImg(string pImageFile, Size pSize, ScaleFactorMode Mode)
	{
		Bitmap pThumb;
		using (System.IO.MemoryStream pStream = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(pImageFile)))
		using (Image pSrcImg = Image.FromStream(pStream))
		{
			double dScaleX = (double)pSize.Width / pSrcImg.Width;
			double dScaleY = (double)pSize.Height / pSrcImg.Height;
			double dScale;
			switch (Mode)
			{
				case ScaleFactorMode.None:
					dScale = 1.0;
					break;
				case ScaleFactorMode.Fill:
					dScale = Math.Max(dScaleX, dScaleY);
					break;
				default:
					dScale = Math.Min(dScaleX, dScaleY);
					break;
			}

			int nWidth = Math.Max(1, (int)(pSrcImg.Width * dScale));
			int nHeight = Math.Max(1, (int)(pSrcImg.Height * dScale));
			Size pThumbSize = (Mode == ScaleFactorMode.Fill) ? pSize : new Size(nWidth, nHeight);

			pThumb = new Bitmap(pThumbSize.Width, pThumbSize.Height);
			using (Graphics g = Graphics.FromImage(pThumb))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				// Fill centres the scaled picture on the box, so equal parts are cropped on each
				// side.
				g.DrawImage(pSrcImg, (pThumbSize.Width - nWidth) / 2, (pThumbSize.Height - nHeight) / 2, nWidth, nHeight);
			}
		}

		return pThumb;
	}

	protected static bool IsRoundedCornersDisabled()
	{
		return false;
	}
	#endregion
}
