using System;
using System.Xml;
using System.Xml.Serialization;

using System.Drawing; // namespace for Rectangle class API


/// <summary>
/// Class QRectangle - Wrapper around a Rectangle that reads and writes
/// itself as "X,Y,Width,Height" text
/// </summary>
[Serializable()] 
public struct QRectangle
{
    /// <summary>
    /// The rectangle object we're wrapping
    /// </summary>
    private Rectangle rectangle;


    /// <summary>
    /// The default fields separator
    /// </summary>
    private static char[] separators;

    /// <summary>
    /// The constructor which takes the text form
    /// </summary>
    /// <param name="pStr">X,Y,Widht,Height in that order</param>
    public QRectangle(string pStr)
        : this()
    {
        this.Value = pStr; // the setter sorts these out
    }// QRectangle()


    /// <summary>
    /// The constructor which takes a single Rectangle
    /// </summary>
    /// <param name="r"></param>
    public QRectangle(Rectangle r)
    {
        this.rectangle = r;
    }

    /// <summary>
    /// The constructor which takes four integers
    /// </summary>
    /// <param name="U1">X origin</param>
    /// <param name="V1">Y orign</param>
    /// <param name="W">Width</param>
    /// <param name="H">Height</param>
    public QRectangle(int U1, int V1, int W, int H)
        : this()
    {
        this.rectangle.X = U1;
        this.rectangle.Y = V1;
        this.rectangle.Width = W;
        this.rectangle.Height = H;
    }// QRectangle()


    /// <summary>
    /// ToString operator. This writes my value format as a string
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return Value;
    }// ToString()


    // Value
    //
    /// <summary>
    /// [set/get] a reference to the string representation of my values
    /// </summary>
    public string Value
    {
        set
        {
            try
            {
                if (value != null)
                {
                    // Splits on comma, colon or space into at most 4 fields, so "1,2,3,4,5" leaves
                    // "4,5" as the Height text. Adjacent separators, as in "1, 2", give an empty
                    // field.
                    string[] fields = value.Split(separators, 4);  // max 4, only four allowed
                    int n = Math.Min(fields.Length, 4);
                    // Fields are set in order, and a field that fails to parse stops the loop
                    // while earlier fields keep their new values. Fewer than 4 fields leave the
                    // rest unchanged, and a null value changes nothing. An OverflowException from
                    // Convert.ToInt32 is not caught here.
                    for (int i = 0; i < n; ++i)
                    {
                        switch (i)
                        {
                            default:
                                // Reached only for i == 0.
                                this.rectangle.X = Convert.ToInt32(fields[i]);
                                break;
                            case 1:
                                this.rectangle.Y = Convert.ToInt32(fields[1]);
                                break;
                            case 2:
                                this.rectangle.Width = Convert.ToInt32(fields[2]);
                                break;
                            case 3:
                                this.rectangle.Height = Convert.ToInt32(fields[3]);
                                break;
                        }
                    }
                }
            }
            catch (System.FormatException fe)
            {
                var ae = new MyAppException(3021, String.Format("QRectangle::set_Value() Xml format error. {0}",
                    fe.Message));
            }
        } // set
        get
        {
            string s = string.Empty;
            try
            {
                // Writes "X,Y,Width,Height", e.g. "10,20,300,40", which the setter reads back.
                s += string.Format("{0},{1}", X.ToString(), Y.ToString())
                   + string.Format(",{0},{1}", Width.ToString(), Height.ToString());
            }
            catch (System.FormatException fe)
            {
                var ae = new MyAppException(3021, String.Format("QRectangle::get_Value() Xml format error. {0}",
                    fe.Message));
            }
            return s;
        }// get
    }// Value


    [XmlIgnore]
    public System.Drawing.Rectangle Rect { get { return rectangle; } }

    [XmlIgnore]
    public int X { get { return rectangle.X; } }

    [XmlIgnore]
    public int Y { get { return rectangle.Y; } }

    [XmlIgnore]
    public int Width { get { return rectangle.Width; } }

    [XmlIgnore]
    public int Height { get { return rectangle.Height; } }

    /// <summary>
    /// Static constructor initializes constants.
    /// </summary>
    static QRectangle()
    {
        // The Value setter splits on these; the static constructor sets them before any instance
        // is used.
        char[] Sep = new char[] { ',', ':', ' ' };
        separators = Sep;
    }
}// end QRectangle
