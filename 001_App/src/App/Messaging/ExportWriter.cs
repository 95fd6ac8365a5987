/*
 * Writes comma-separated lines to a file stream. A constructor resets state, stores the header
 * properties and opens the file, then each WriteValues call emits one line of values through
 * WriteColumns until CloseFile closes the stream.
 */
namespace App.Messaging
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    internal partial class ExportWriter
    {
        protected FileStream OutputStream;
        protected QProperties Fields;
        protected bool AppendMode;
        protected QProperties Header;

        /// <summary>
        /// ResetState runs first so that the Append flag and header stored afterwards are not
        /// cleared by it.
        /// </summary>
        public ExportWriter(string pFileName, ExportFormat Format, QProperties pHdr, [MarshalAs(UnmanagedType.U1)] bool Append)
        {
            this.ResetState();
            this.AppendMode = Append;
            this.Header = pHdr;
            this.OpenFile(pFileName);
        }

        /// <summary>
        /// Without an Append argument, AppendMode keeps the false value that ResetState gives it.
        /// </summary>
        public ExportWriter(string pFileName, ExportFormat Format, QProperties pHdr)
        {
            this.ResetState();
            this.Header = pHdr;
            this.OpenFile(pFileName);
        }

        public void WriteValues(QProperties pProps)
        {
            this.WriteColumns(pProps, false);
        }

        /// <summary>
        /// Writes one CSV line from the properties: the names when bNames is true, otherwise the
        /// values. Each field is passed through SizeFormatter.CsvField and fields are joined by commas,
        /// with no comma before the first.
        /// </summary>
        public void WriteColumns(QProperties pProps, [MarshalAs(UnmanagedType.U1)] bool bNames)
        {
            // Starts with room for 512 characters, and longer lines grow the builder as needed.
            StringBuilder line = new StringBuilder(0x200);
            // With no properties the loop is skipped and an empty line is written.
            for (int index = 0; index < pProps.Count; index++)
            {
                if (index > 0)
                {
                    line.Append(",");
                }
                string value = bNames ? pProps.get_NameAt(index) : pProps.get_ValueAt(index);
                line.Append(SizeFormatter.CsvField(value));
            }
            this.WriteLine(line.ToString());
        }

        public void CloseFile()
        {
            this.OutputStream.Close();
        }

        protected void ResetState()
        {
            this.AppendMode = false;
            this.Header = null;
        }

        /// <summary>
        /// Only suppresses finalization; the stream stays open until CloseFile is called.
        /// </summary>
        public void ReleaseResources()
        {
            GC.SuppressFinalize(this);
        }

        public enum ExportFormat
        {
            FF_Xml = 1,
            FF_Csv = 0
        }
    }
}
