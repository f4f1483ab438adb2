using System.IO;
using System.Text;
using Serilog;

namespace ducmd
{
    /// <summary>
    /// Writes through to the console and copies each completed line into the log, after the
    /// prefix. Disposing logs a last unfinished line; the console writer itself stays open.
    /// </summary>
    class DoubleWriter : TextWriter
    {
        private readonly TextWriter _inner;
        private readonly string _prefix;
        private readonly StringBuilder _line = new StringBuilder();

        public DoubleWriter(TextWriter inner, string prefix)
        {
            _inner = inner;
            _prefix = prefix;
        }

        public override Encoding Encoding => _inner.Encoding;

        public override void Write(char value)
        {
            _inner.Write(value);
            if (value == '\n')
            {
                LogLine();
            }
            else if (value != '\r')
            {
                _line.Append(value);
            }
        }

        public override void Flush() => _inner.Flush();

        protected override void Dispose(bool disposing)
        {
            if (disposing && _line.Length > 0)
            {
                LogLine();
            }

            base.Dispose(disposing);
        }

        private void LogLine()
        {
            Log.Information("{Prefix}{Line}", _prefix, _line.ToString());
            _line.Clear();
        }
    }
}
