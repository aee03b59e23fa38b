/*
 * Reads a text file a bit at a time. The stream stays open between calls, so each ReadFile returns
 * only the lines added since the last call, decoded as ASCII and split on '\n'. If the file does
 * not exist yet, opening is tried again on every read until it appears.
 */
namespace LANNOLOR.Mesh.EditingModule
{
    using System.IO;

    public class FileMonitor
    {
        private readonly string _inputPath;
        private FileStream _fs;

        public FileMonitor(string path)
        {
            _inputPath = path;
            if (File.Exists(path))
            {
                // ReadWrite sharing lets another process keep writing the file while it is read
                // here.
                _fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
        }

        public string[] ReadFile()
        {
            string[] sa = new string[0];
            if (_fs == null)
            {
                if (File.Exists(_inputPath))
                {
                    // A file that was missing at construction is opened here on the first read
                    // after it appears.
                    _fs = new FileStream(_inputPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
            }
            if (_fs != null)
            {
                var sb = new System.Text.StringBuilder();
                byte[] b = new byte[1024];
                int read;
                while ((read = _fs.Read(b, 0, b.Length)) != 0)
                {
                    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                    sb.Append(encoding.GetString(b, 0, read));
                    b = new byte[1024];
                }
                if (sb.Length > 0)
                {
                    // A trailing '\n' gives a final empty element, and a line still being written
                    // can arrive split across two calls.
                    sa = sb.ToString().Split('\n');
                }
            }
            // The array is empty when the file is missing or nothing new was written.
            return sa;
        }

        public void CloseFile()
        {
            if (_fs != null)
            {
                _fs.Close();
            }
        }
    }
}
