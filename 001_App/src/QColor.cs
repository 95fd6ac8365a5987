/*
 * Wraps a System.Drawing.Color so that XML serialization can carry it as an "a:r:g:b" string
 * through ColorCode. The Color property reads the value but does not set it.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

[Serializable]
public class QColor
{
    // Can't serialize a Color, so do it manually using ColorCode
    protected Color CurrentColor;
    protected const char ColorSeparator = ':';

    /// <summary>
    /// Colours built this way are always fully opaque.
    /// </summary>
    public QColor(int r, int g, int b)
    {
        CurrentColor = new Color();

        // Colors can't be negative, so use 0 for negative values.
        if ( r < 0 )
            r = 0;
        if (g < 0)
            g = 0;
        if (b < 0)
            b = 0;

        // Values above 255 are not clamped, and Color.FromArgb throws an ArgumentException for
        // them.
        Color   tmpColor = Color.FromArgb(r, g, b);
        CurrentColor = tmpColor;
    }

    public QColor(QColor pOther)
    {
        CurrentColor = new Color();
        CurrentColor = pOther.CurrentColor;
    }

    public QColor(Color c)
    {
        CurrentColor = new Color();
        CurrentColor = c;
    }

    public QColor()
    {
        CurrentColor = new Color();
        Color   TempColor = Color.White;
        // The parameterless constructor gives white, the colour deserialization starts from before
        // ColorCode is set.
        CurrentColor = TempColor;
    }

    /// <summary>
    /// format: a:r:g:b. 4 values separated by colons. Needed since can't serialize/deserialize a Color directly.
    /// </summary>
    public string ColorCode
    {
        get
        {
            return string.Format("{0}:{1}:{2}:{3}", CurrentColor.A, CurrentColor.R, CurrentColor.G, CurrentColor.B);
        }

        set
        {
            // Text that does not split into exactly four parts leaves the opaque white defaults.
            // For example, "255:0:128:0" gives an opaque green of 128.
            String[] Values = value.Split(ColorSeparator);

            // Defaults.
            int a = 255;
            int r = 255;
            int g = 255;
            int b = 255;

            if ( 4 == Values.Length )
            {
                // Convert.ToInt16 throws on text that is not a number.
                a = Convert.ToInt16(Values[0]);
                r = Convert.ToInt16(Values[1]);
                g = Convert.ToInt16(Values[2]);
                b = Convert.ToInt16(Values[3]);
            }

            Color TempColor = Color.FromArgb(a,r,g,b);

            CurrentColor = TempColor;
        }
    }

    [XmlIgnore]
    public Color Color
    {
        get
        {
            // Color is a struct, so the caller receives a copy.
            Color   Temp = CurrentColor;
            return Temp;
        }
    }
}
