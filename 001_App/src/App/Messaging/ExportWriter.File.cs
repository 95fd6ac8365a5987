namespace App.Messaging
{
    using System;
    using System.IO;
    using System.Text;

    internal partial class ExportWriter
    {
        /// <summary>
        /// Opens the export file and writes the header line of column names. In append mode the
        /// file is extended and the header is written only when the file is still empty.
        /// </summary>
        protected void OpenFile(string pFileName)
        {
            this.OutputStream = new FileStream(pFileName, this.AppendMode ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            if ((this.Header != null) && (this.OutputStream.Length == 0L))
            {
                this.WriteColumns(this.Header, true);
            }
        }

        /// <summary>
        /// Writes one line of the file, ended by CR LF.
        /// </summary>
        protected void WriteLine(string pLine)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(pLine + "\r\n");
            this.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
