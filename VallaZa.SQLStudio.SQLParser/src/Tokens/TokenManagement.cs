using System.Collections.Generic;

namespace VallaZa.SQLStudio.SQLParser.Tokens
{
    /// <summary>
    /// Splits script text into statements, each one a list of word tokens.
    /// </summary>
    public class TokenManagement
    {
        static readonly HashSet<string> SignFollows = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase) { "(", ",", "=", "<>", "!=", ">=", "<=", ">", "<", "+", "-", "*", "/", "SELECT", "PRINT", "WHERE", "AND", "OR", "NOT", "THEN", "WHEN", "RETURN", "IF", "WHILE", "IN", "LIKE", "BETWEEN", "IS", "TOP", "WAITFOR" };

        /// <summary>
        /// Returns the first non-whitespace character at or after start, or null if only whitespace
        /// remains.
        /// </summary>
        public static char? LookAhead(string str, int start)
        {

                for (int i = start; i < str.Length; i++)
                {
                    char c = str[i];
                    if (!char.IsWhiteSpace(c)) return c;
                }

            return null;
        }

        public static List<List<string>> Tokenize(string str)
        {
            List<List<string>> outer = new List<List<string>>();
            List<string> wordlist = new List<string>();

            outer.Add(wordlist);
            // null outside a comment, true inside a line comment, false inside a block comment.
            bool? inComment = null;
            if (str.Length > 0)
            {
                string word = "";
                bool inquote = false;

                // Square-bracket depth. Inside brackets every character, including spaces, joins
                // one token and the brackets are dropped: "[Order Date]" gives the token Order
                // Date.
                int breaktoken = 0;
                for (int i = 0; i < str.Length; i++)
                {
                    char c = str[i];
                    char? currentChar = c;
                    char? nextChar = str.Length > i + 1 ? (char?)str[i + 1] : null;
                    char? prevChar = i > 0 ? (char?)str[i - 1] : null;
                    if (inComment != null)
                    {
                        if (inComment.Value && currentChar == '\n') { inComment = null; } //a line comment ends at the line end
                        else if (!inComment.Value && currentChar == '*' && nextChar == '/') { i++; inComment = null; } //chop off nextchar as well
                    }
                    else if (c == '[' && !inquote) { if (word.Length > 0 && breaktoken == 0) { wordlist.Add(word); word = string.Empty; } breaktoken++; }
                    else if (c == ']' && !inquote) { breaktoken--; if (word.Length > 0 && breaktoken == 0) { wordlist.Add(word); word = string.Empty; } }
                    else if (breaktoken > 0) word += c.ToString();
                    else if (inquote) //if we are in scope of char, add all to buffer, so we can output it without tokenizing it
                    {
                        if (c == '\'')
                        {
                            // A doubled quote is an escaped quote and only one of the pair is
                            // kept: 'it''s' becomes 'it's'.
                            if (nextChar != null && nextChar == '\'') //skip this and the next
                            {
                                word += c.ToString();
                                i++;
                            }
                            else
                            {
                                // The closing quote ends the token, even if letters follow it
                                // directly.
                                inquote = false;
                                word += c.ToString();
                                wordlist.Add(word);
                                word = string.Empty;
                            }
                        }
                        else
                        {
                            word += c.ToString();
                        }
                    }
                    else if (!inquote && !char.IsWhiteSpace(c))
                    {
                        if (c == '-' && nextChar != null && nextChar == '-') //In line comment
                        {
                            // The pending word is flushed first so it does not merge with text
                            // after the comment.
                            if (word.Length > 0) { wordlist.Add(word); word = string.Empty; }
                            inComment = true;
                        }
                        else if (c == '/' && nextChar != null && nextChar == '*') //Start of block comment
                        {
                            if (word.Length > 0) { wordlist.Add(word); word = string.Empty; }
                            inComment = false;
                        }
                        else if (c == ';')  //Statement termination character
                        {
                            if (word.Length > 0) { wordlist.Add(word); word = string.Empty; }
                            // A ';' outside quotes, brackets and comments ends the statement. ";;"
                            // leaves an empty list between the two semicolons.
                            wordlist = new List<string>();
                            outer.Add(wordlist);
                        }
                        else
                        {
                            // SELECT, UPDATE and INSERT, matched as a whole word at this character,
                            // start a new statement without needing a ';', unless the current list
                            // is still empty or ends with the FOR of a cursor's query. More than six
                            // characters must remain in the text for the match to be tried.
                            if (word.Length == 0 && !(wordlist.Count > 0 && wordlist[wordlist.Count - 1].Is("FOR")) && str.Length > i + 6 && !char.IsLetterOrDigit(str[i + 6]) && str[i + 6] != '_' && (str.Substring(i, 6).Is("SELECT") || str.Substring(i, 6).Is("UPDATE") || str.Substring(i, 6).Is("INSERT")))
                            {
                                if (word.Length > 0)
                                {
                                    wordlist.Add(word);
                                    word = string.Empty;
                                }

                                if (wordlist.Count > 0)
                                {
                                    wordlist = new List<string>();
                                    outer.Add(wordlist);
                                }
                            }

                            if (c == '\'')
                            {
                                inquote = true;
                                word += c.ToString();
                            }
                            else
                            {
                                // Two-character operators <>, !=, >= and <= are kept as one token.
                                if (c == '<' && nextChar != null && nextChar == '>')
                                {
                                    if (word.Length > 0)
                                    {
                                        wordlist.Add(word);
                                        word = string.Empty;
                                    }
                                    wordlist.Add("<>");
                                    i++;
                                }
                                else if ((c == '!' || c == '>' || c == '<') && nextChar != null && nextChar == '=')
                                {
                                    if (word.Length > 0)
                                    {
                                        wordlist.Add(word);
                                        word = string.Empty;
                                    }
                                    wordlist.Add(c.ToString() + "=");
                                    i++;
                                }
                                else if (c == '(' || c == ')' || c == '=' || c == '>' || c == '<' || c == ',' || (c == '*' && prevChar != null && prevChar != '.') || c == '/' || c == '+' || c == '-')
                                {
                                    if (c == '=')
                                    {
                                        if (word == "!" || word == ">" || word == "<")
                                        {
                                            wordlist.Add(word + c.ToString());
                                            word = string.Empty;
                                            continue;
                                        }
                                    }

                                    // Operators flush the pending word, so "a=1" splits into a, =,
                                    // 1.
                                    if (word.Length > 0)
                                    {
                                        wordlist.Add(word);
                                        word = string.Empty;
                                    }

                                    // A '-' is a sign rather than subtraction at the start, or
                                    // after an operator, '(', ',' or a keyword, when the next
                                    // non-space character is a digit. "x = -5" gives the token -5,
                                    // while "3 -5" and "@k - 5" give 3, -, 5 and @k, -, 5.
                                    if (wordlist.Count == 0 || SignFollows.Contains(wordlist[wordlist.Count - 1]))
                                    {
                                        if (c == '-')
                                        {
                                            var ahead = LookAhead(str, i + 1);
                                            if (char.IsNumber(ahead.GetValueOrDefault()))
                                            {
                                                //if it's not the subtractor, but the negation token than please use it
                                                word += c.ToString();
                                                continue;
                                            }
                                        }
                                    }

                                    wordlist.Add(c.ToString());
                                }
                                else
                                {
                                    // Any other character extends the current word, which ends at
                                    // the next whitespace.
                                    word += c.ToString();
                                    if (nextChar != null && (char.IsWhiteSpace(nextChar.Value) || nextChar == ';'))
                                    {
                                        // BEGIN, END or ELSE followed by whitespace or ';' gets a list of
                                        // its own, with a fresh list opened after it. "IF @a = 1
                                        // BEGIN SET" gives [IF, @a, =, 1], [BEGIN], [SET].
                                        if (string.Equals(word, "BEGIN", System.StringComparison.InvariantCultureIgnoreCase) ||
                                            string.Equals(word, "END", System.StringComparison.InvariantCultureIgnoreCase) ||
                                            string.Equals(word, "ELSE", System.StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            //these are the bookend words of a statement block and need to always be in their own top-level scope
                                            wordlist = new List<string>();
                                            outer.Add(wordlist);
                                            wordlist.Add(word);
                                            wordlist = new List<string>();
                                            outer.Add(wordlist);
                                        }
                                        else
                                        {
                                            wordlist.Add(word);
                                        }
                                        word = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
                // Flushes the text after the last whitespace. END or ELSE at the very end of the
                // text is placed in a new list.
                if (word.Length > 0)
                {
                    if (string.Equals(word, "END", System.StringComparison.InvariantCultureIgnoreCase) || string.Equals(word, "ELSE", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        //these are the bookend words of a statement block and need to always be in their own top-level scope
                        wordlist = new List<string>();
                        outer.Add(wordlist);
                    }

                    wordlist.Add(word);
                }
            }
            return outer;
        }
    }
}
