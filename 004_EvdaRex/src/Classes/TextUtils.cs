using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EvdaRex.Classes
{
    public class TextUtils
    {
        /// <summary>
        /// The e-mail addresses in the text, each once, in the order they first appear.
        /// </summary>
        public static List<string> ExtractEmails(string text)
        {
            List<string> emails = new List<string>();
            foreach (Match match in Regex.Matches(text ?? string.Empty, @"[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}"))
                if (!emails.Exists(e => e.Equals(match.Value, StringComparison.OrdinalIgnoreCase)))
                    emails.Add(match.Value);
            return emails;
        }
    }
}
