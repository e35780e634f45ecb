using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Base.Utils.GameConsole
{
    /// <summary>
    /// Parser is quite simple. Some BNF would be:
    /// Command := <COMMAND_CALL>|<VARIABLE_ASSIGN>|<VARIABLE_QUERY>|<EMPTY>
    /// EMPTY := ";"
    /// VARIABLE_QUERY := <IDENTIFIER>";"
    /// VARIABLE_ASSIGN:= <IDENTIFIER>"="(<IDENTIFIER>|<QUOTED_VALUE>)";"
    /// COMMAND_CALL := <IDENTIFIER>(<IDENTIFIER>|<QUOTED_VALUE>)*";"
    /// 
    /// I.e. any command can can be followed by arbitraty amount of spaces, then either ; or EOL or comment (# to the EOL).
    /// 
    /// The trick here, is that these checks are expensive, and we cannot really afford to evaluate them all the time we execute command
    /// because command line can consist many commands. E.g. User input can be  "var_hp = 100;var_sanity = 100;clear;" and now each evaluation
    /// would need to evaluate the string for var_hp, var_sanity, clear
    /// 
    /// Since console can be only as fast as its slowest component (that is due for output), we need to make some compromises. I'll make a compromise
    /// and say, let's keep parsing simple - next symbol determines what we do.
    /// </summary>
    class CommandLineParser
    {
        /// <summary>
        /// Splits one console line into commands, one per entry; a parse error anywhere throws and
        /// no commands from that line are returned.
        /// </summary>
        public IEnumerable<ICommand> ReadCommandLine(string commandLine)
        {
            List<ICommand> result = new List<ICommand>();

            using (TextReader textReader = new StringReader(commandLine))
            {
                while (true)
                {
                    // Leading whitespace is skipped so ReadCommand sees the first real character
                    // of each entry.
                    Helper.SkipWhitespace(textReader);

                    // Every pass adds a command, so "a;;b;" yields a, empty, b and empty, and an
                    // empty line still yields one EmptyCommand.
                    result.Add(ReadCommand(textReader));

                    Helper.SkipWhitespace(textReader);

                    // After an entry only end of text or ';' may follow; anything else is an
                    // error.
                    int nextCharacter = textReader.Peek();
                    if (nextCharacter == -1)
                    {
                        break;
                    }
                    else if (((char)nextCharacter) != ';')
                    {
                        // Counting what is left lets the message show the text up to the bad
                        // token, e.g. "clear x" after reading "clear" reports "Unexpected token
                        // after clear".
                        int countLeft = 0;
                        while (textReader.Read() != -1)
                        {
                            countLeft++;
                        }
                        throw new ApplicationException("Unexpected token after " + commandLine.Substring(0, commandLine.Length - countLeft));
                    }
                    else
                    {
                        // Consumes the ';' so the next pass starts on the following entry.
                        textReader.Read();
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// The first character decides the kind of entry: ';' or end gives an empty command, '#' a
        /// comment, anything else an identifier looked up first as a command, then as a variable.
        /// </summary>
        ICommand ReadCommand(TextReader r)
        {
            int next = r.Peek();
            char nextCh = (char)next;
            if (next == -1 || nextCh == ';')
            {
                // The ';' is left unread so ReadCommandLine can consume it as the separator.
                return new EmptyCommand();
            }
            else if (nextCh == '#')
            {
                // A comment runs to the end of the line, so an entry after '#' on the same line is
                // never parsed.
                r.ReadLine();
                return new EmptyCommand();
            }

            string identifier = ReadIdentifier(r);

            // A name registered as both command and variable is always treated as a command.
            if (ConsoleCommandAttribute.HasCommand(identifier))
            {
                // This is a command
                IEnumerable<string> args = ReadArguments(r);
                return new CommandCallCommand()
                {
                    Command = identifier,
                    Arguments = args
                };
            }
            else if (ConsoleVariableAttribute.HasVariable(identifier))
            {
                // This is a variable query or assignment
                Helper.SkipWhitespace(r);

                next = r.Peek();
                // The ';' is left unread so ReadCommandLine can consume it as the separator.
                if (next == -1 || next == ';')
                {
                    return new QueryVariableCommand() { VariableName = identifier };
                }
                else if (next == '=')
                {
                    r.Read();

                    string value = ReadValue(r);
                    return new AssignVariableCommand()
                    {
                        VariableName = identifier,
                        Value = value
                    };
                }
                else
                {
                    throw new ApplicationException("Unknown characters after variable '" + identifier + "'");
                }

            }
            else
            {
                throw new ApplicationException("Unknown identifier '" + identifier + "'");
            }
        }



        /// <summary>
        /// Reads a name that starts with a letter or '_' and continues with letters, digits or '_';
        /// it stops before whitespace, ';', '=' or end of text without consuming them.
        /// </summary>
        string ReadIdentifier(TextReader r)
        {
            int id0 = r.Read();
            if (id0 == -1)
            {
                throw new ApplicationException("Identifier expected, found EOL.");
            }
            char c = (char)id0;
            if (c != '_' && !Char.IsLetter(c))
            {
                throw new ApplicationException("Identifier should start with letter or '_'.");
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(c);

            while (true)
            {
                int next = r.Peek();
                c = (char)next;
                // '=' ends the name so "var_hp=100" works without spaces.
                if (next == -1 || Char.IsWhiteSpace(c) || c == ';' || c == '=')
                {
                    return sb.ToString();
                }
                if (!Char.IsLetterOrDigit(c) && c != '_')
                {
                    throw new ApplicationException("Identifier must contain only letters, numbers and '_'.");
                }
                sb.Append(c);

                r.Read();
            }
        }

        /// <summary>
        /// Reads one value, quoted or bare, with the escapes \r and \n; any other escaped character
        /// is taken literally, so \" or \; adds that character.
        /// </summary>
        string ReadValue(TextReader r)
        {
            // A value must follow, so "var_hp =" with nothing after it throws here.
            if (!Helper.SkipWhitespace(r))
            {
                throw new ApplicationException("Value expected, found EOL.");
            }
            StringBuilder sb = new StringBuilder();
            char c = (char)r.Peek();
            // A quoted value may use either quote character and ends only at the same one, so 'say
            // "hi"' keeps the inner double quotes.
            if (c == '"' || c == '\'')
            {
                r.Read();
                char quote = c;
                while (true)
                {
                    int nextCh = r.Read();
                    if (nextCh == -1)
                    {
                        throw new ApplicationException("A quote is not closed.");
                    }
                    c = (char)nextCh;
                    if (c == '\\')
                    {
                        int next = r.Read();
                        if (next == -1)
                        {
                            throw new ApplicationException("Found EOL after an escape character.");
                        }
                        c = (char)next;
                        if (c == 'r')
                        {
                            sb.Append('\r');
                        }
                        else if (c == 'n')
                        {
                            sb.Append('\n');
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }
                    else if (c == quote)
                    {
                        // The closing quote is consumed; whatever follows is left for the caller.
                        return sb.ToString();
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
            }

            // Not finished or quoted value will be an argument to someting else
            while (true)
            {
                // A bare value ends before ';', whitespace or end of text and leaves that
                // character unread; '#' and '=' are kept as part of it.
                int next = r.Peek();
                c = (char)next;
                if (next == -1)
                {
                    return sb.ToString();
                }
                else if (c == ';')
                {
                    return sb.ToString();
                }
                else if (c == '\\')
                {
                    // Both the backslash and the escaped character are consumed, so an escaped
                    // space or ';' does not end the value.
                    r.Read();
                    int nextCh = r.Read();
                    if (nextCh == -1)
                    {
                        throw new ApplicationException("Found EOL after an escape character.");
                    }
                    c = (char)nextCh;
                    if (c == 'r')
                    {
                        sb.Append('\r');
                    }
                    else if (c == 'n')
                    {
                        sb.Append('\n');
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                else
                {
                    // Unquoted value breaks here
                    if (Char.IsWhiteSpace(c))
                    {
                        return sb.ToString();
                    }

                    r.Read();
                    sb.Append(c);
                }
            }
        }

        /// <summary>
        /// Collects values after a command name until ';', a '#' comment or end of text; zero
        /// arguments gives an empty list.
        /// </summary>
        IEnumerable<string> ReadArguments(TextReader r)
        {
            List<string> result = new List<string>();

            while (true)
            {
                // This check covers end of text reached while skipping whitespace.
                if (!Helper.SkipWhitespace(r))
                {
                    return result;
                }

                int nextCh = r.Peek();
                char c = (char)nextCh;

                if (nextCh == -1 || c == ';')
                {
                    // This was the last argument
                    return result;
                }
                else if (c == '#')
                {
                    // Comment
                    r.ReadLine();
                    return result;
                }
                else
                {
                    result.Add(ReadValue(r));
                }
            }
        }

    }
}
