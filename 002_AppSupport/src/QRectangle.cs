/*
 * Serializable wrapper around a System.Drawing Rectangle; XML serialization reads and writes it
 * only through the Value string, and Rect and the coordinate properties are read-only and ignored
 * by XML. The Value setter splits text on commas, colons or spaces into X, Y, Width and Height.
 * The getter formats the four numbers back through two table formats.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using QUtils;
using AppSupport;

#region public struct QRectangle

[Serializable]
public struct QRectangle
{
    private static char[] valueSeparators = new Char[3];
    private Rectangle bounds;

    /// <summary>
    /// The this() call zeroes all fields first, because a struct constructor must assign them
    /// before the Value setter can run.
    /// </summary>
    public QRectangle(string pStr) : this()
    {
        Value = pStr;
    }

    public QRectangle( Rectangle r ) { bounds = r; }

    public QRectangle( int U1, int V1, int W, int H ) : this()
    {
        bounds.X = U1; bounds.Y = V1; bounds.Width = W; bounds.Height = H;
    }

    public override string ToString()
    {
        return Value;
    }

    public string Value
    {
        set
        {
            try
            {
                if ( value == null ) return;
                int i;
                // The split yields at most four pieces. Any further separators stay inside the
                // fourth piece, and adjacent separators yield an empty piece; either case makes
                // Convert.ToInt32 throw FormatException. For example, "10,20:30 40" sets X 10, Y
                // 20, Width 30 and Height 40.
                string[] RectVals = value.Split( valueSeparators, 4 );

                // Fields past the last piece keep their earlier values, and a failure partway
                // through keeps the fields already parsed.
                for ( i = 0; i < Math.Min( RectVals.Length, 4 );
                      i++ )
                    switch ( i )
                    {
                        case 0:
                            bounds.X = Convert.ToInt32( RectVals[i] );
                            break;
                        case 1:
                            bounds.Y = Convert.ToInt32( RectVals[i] );
                            break;
                        case 2:
                            bounds.Width = Convert.ToInt32( RectVals[i] );
                            break;
                        case 3:
                            bounds.Height = Convert.ToInt32( RectVals[i] );
                            break;
                    }
            }
            catch ( System.FormatException e )
            {
                new MyAppException( 3021, String.Format( StringTable.DecodeText13870Len90(), e.Message ) );
            }
        }
        get
        {
            string ret = String.Empty;
            try
            {
                int x, y, w, h;
                h = bounds.Height;
                w = bounds.Width;
                y = bounds.Y;
                x = bounds.X;
                ret = String.Format(StringTable.DecodeText906Len14(), x.ToString(), y.ToString()) + String.Format(StringTable.DecodeText4162Len16(), w.ToString(), h.ToString());
            }
            catch ( System.FormatException e )
            {
                new MyAppException( 3021, String.Format( StringTable.DecodeText3696Len90(), e.Message ) );
            }
            return ret;
        }
    }

    [XmlIgnoreAttribute]
    public Rectangle Rect
    {
        get { return bounds; }
    }

    [XmlIgnoreAttribute]
    public int X
    {
        get { return bounds.X; }
    }

    [XmlIgnoreAttribute]
    public int Y
    {
        get { return bounds.Y; }
    }

    [XmlIgnoreAttribute]
    public int Width
    {
        get { return bounds.Width; }
    }

    [XmlIgnoreAttribute]
    public int Height
    {
        get { return bounds.Height; }
    }

    static QRectangle()
    {
        valueSeparators[0] = ',';
        valueSeparators[1] = ':';
        valueSeparators[2] = ' ';
    }
}

#endregion //  QRectangle
