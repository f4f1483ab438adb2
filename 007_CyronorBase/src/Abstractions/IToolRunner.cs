/*
 * Runs a tool with arguments and returns its result code, output and error text as one tuple; the
 * working directory and both encodings default to null.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IToolRunner
    {
        Task<(int result, string output, string error)> RunTool(string tool, string args, string workingDir = null,
            System.Text.Encoding outputEncoding = null, System.Text.Encoding errorEncoding = null);
    }
}
