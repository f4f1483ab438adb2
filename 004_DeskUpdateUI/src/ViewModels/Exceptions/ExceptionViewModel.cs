/*
 * Turns an exception into display text for an error view. The text has three parts: a formatted
 * summary of the wrapped exception, a general description that the caller can extend, and a
 * details block built from the messages in the inner exception chain. All text is computed once in
 * the constructor and exposed through read-only properties. The one action opens the support
 * contact form address from resources through the shell.
 */
using Cyronor.Base.Errors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using DeskUpdate.UI.Properties;

namespace DeskUpdate.UI.ViewModels.Exceptions
{
    public class ExceptionViewModel
    {
        private readonly string _exceptionMessage;
        private readonly string _exceptionMessageDetails;
        private readonly string _headText;
        private readonly string _description;
        private readonly bool _showPelvitiaSupportLink;

        public ExceptionViewModel(Exception exception, string head, string additionalDescription = null)
        {
            _headText = head;
            _exceptionMessage = ExceptionHelper.Format(ExceptionHelper.Wrap(exception));
            _description = Resources.Exception_Description_GeneralException;
            _showPelvitiaSupportLink = true;
            // Extra text that is only whitespace is ignored; any other text follows the general
            // description after one blank line.
            if (!string.IsNullOrWhiteSpace(additionalDescription))
            {
                _description = _description + Environment.NewLine + Environment.NewLine + additionalDescription;
            }
            // Runs last, while _exceptionMessageDetails is still unassigned, so the builder in
            // GetExceptionDetails starts empty.
            _exceptionMessageDetails = GetExceptionDetails(exception);
        }

        public string ExceptionMessage => _exceptionMessage;

        public string ExceptionMessageDetails
        {
            get => _exceptionMessageDetails;
        }

        /// <summary>
        /// True only when at least one inner exception contributed a non-empty trimmed message.
        /// </summary>
        public bool ExceptionDetailsVisible
        {
            get => !String.IsNullOrWhiteSpace(_exceptionMessageDetails);
        }

        public string HeadText => _headText;

        public string Description => _description;

        public bool ShowPelvitiaSupportLink => _showPelvitiaSupportLink;

        public void OpenPelvitiaSupportWebsite()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Resources.Exception_SupportContactFormLinkUrl,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Walks the InnerException links, starting below the given exception. It skips empty and
        /// repeated trimmed messages and inserts each new one at the front, with a blank line
        /// before the text already there. For an exception A with inner B and inner C, the result
        /// is "C", a blank line, then "B": deepest first, and A's own message is never included.
        /// </summary>
        private string GetExceptionDetails(Exception exception)
        {
            var details = new HashSet<string>();
            var stringBuilder = new StringBuilder(_exceptionMessageDetails);

            while (true)
            {
                var innerException = exception.InnerException;
                if (innerException == null) break;

                var exceptionMessage = innerException.Message.Trim();
                if (!details.Contains(exceptionMessage) && !string.IsNullOrEmpty(exceptionMessage))
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Insert(0, Environment.NewLine, 2);
                    }

                    stringBuilder.Insert(0, exceptionMessage);
                    details.Add(exceptionMessage);
                }

                exception = innerException;
            }

            return stringBuilder.ToString();
        }
    }
}
