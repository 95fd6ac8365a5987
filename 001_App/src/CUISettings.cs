/*
 * UI settings: the window snap distance and a set of panel colours held as QColor. At construction
 * the colours are taken from the current system colours, and ProfileAltColor is derived from the
 * window colour.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Runtime.InteropServices;

[Serializable]
public class CUISettings
{
    // Window.
    public int WindowSnapDistance;
    public QColor   WindowBackgroundColor;

    // TextPanel
    public QColor   MenuBackgroundColor;

    public QColor   ProfileColor;
    public QColor   ProfileAltColor;
    public QColor   ProfileSelColor;
    public QColor   ProfileTextColor;
    public QColor   ProfileSelTextColor;
    public QColor   MenuPanelColor;
    public QColor   MenuLinkColor;
    public QColor   RightPanelColor;

    public CUISettings()
    {
        WindowSnapDistance = 15;
        WindowBackgroundColor = new QColor(SystemColors.Window);

        MenuBackgroundColor = new QColor(SystemColors.Menu);
        RightPanelColor = new QColor(WindowBackgroundColor);
        ProfileColor = new QColor(WindowBackgroundColor);
        Color tmp = ProfileColor.Color;
        // Ten below the window colour on each channel. QColor clamps negatives to 0, so a channel
        // of 5 becomes 0.
        ProfileAltColor = new QColor(tmp.R-10,tmp.G-10,tmp.B-10);
        ProfileSelColor = new QColor(SystemColors.Highlight);
        ProfileTextColor = new QColor(SystemColors.MenuText);
        ProfileSelTextColor = new QColor(SystemColors.HighlightText);
        MenuPanelColor = new QColor(SystemColors.ActiveCaption);
        MenuLinkColor = new QColor(SystemColors.ActiveCaptionText);
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool Equals(CUISettings pOther)
    {
        // Returns true for any argument, so two UI settings never compare as different.
        return true;
    }
}
