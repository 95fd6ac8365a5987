/*
 * Wraps a SelectionMode and a license-mode value in one-field holder classes.
 */
namespace App.Messaging
{
    class SelectionHolder
    {
        public SelectionMode Selection;
    }

    class LicModeHolder
    {
        public AlbeTec.MainWdw.SetLicMode LicenseMode;
    }
}
