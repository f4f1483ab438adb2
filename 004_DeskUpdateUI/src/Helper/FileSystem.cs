/*
 * Formats a byte count as text by dividing by 1024 until the value drops below 1024, then pairing
 * it with the matching unit and one decimal.
 */
namespace DeskUpdate.UI.Helper
{
    public class FileSystem
    {
        public static string GetFormattedFileSize(long fileSize)
        {
            if (fileSize == 0)
            {
                return "0 MB";
            }

            string[] sizeSuffixes = { "Bytes", "KB", "MB", "GB", "TB" };
            double formattedFileSize = fileSize;
            int i = 0;

            // For 1536: 1536 is at least 1024, so it becomes 1.5 with i = 1; 1.5 stops the loop,
            // giving "1.5 KB".
            for (; i < sizeSuffixes.Length; i++)
            {
                if (formattedFileSize < 1024)
                {
                    break;
                }

                formattedFileSize /= 1024;
            }

            return $"{formattedFileSize:F1} {sizeSuffixes[i]}";
        }
    }
}
