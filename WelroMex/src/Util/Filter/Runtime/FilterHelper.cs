/*
 * Expands {{...}} placeholders in text using a filter context. Each placeholder is split on pipes
 * into segments. Each segment is parsed into a node: a bare name looks up a context member,
 * name(args) calls a method, and name[...] reads an object property or a collection index. The
 * nodes are chained, with each step taking the previous step's result, and a final value that can
 * be stringified replaces the placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelroMex.Util.Filter.Data;
using WelroMex.New_Core.Types.Exceptions;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace WelroMex.Util.Filter.Runtime
{
    public class FilterHelper
    {
        private readonly IFilterContext _context;

        public FilterHelper(IFilterContext context)
        {
            _context = context;
        }

        public async Task<string> Process(string input)
        {
            // Null input returns null. Text without placeholders is returned unchanged.
            if(input == null) return null;
            // The lazy quantifier stops at the first "}}", so "{{a}} and {{b}}" gives two matches
            // rather than one.
            var matches = Regex.Matches(input, @"{{.+?}}");
            StringBuilder sb = new StringBuilder();
            var outputOffset = 0;
            foreach (Match match in matches)
            {
                // Copies the literal text between the previous placeholder and this one.
                sb.Append(input, outputOffset, match.Index-outputOffset);
                // Strips the two braces on each side. The chain starts with null input, so its
                // first segment must read from the context. Example: {{name|toUpper()}} looks up
                // "name" and then upper-cases it.
                var stringable = await GetRootFilterNode(match.Value.Substring(2, match.Value.Length - 4)).Execute(_context, null) as IFilterStringable;
                // Results that are null or not stringable become an empty string instead of
                // failing.
                sb.Append(stringable?.ToString() ?? String.Empty);
                outputOffset = match.Index + match.Length;
            }
            // Appends whatever follows the last placeholder, or the whole input when there were no
            // matches.
            sb.Append(input, outputOffset, input.Length - outputOffset);
            return sb.ToString();
        }

        /// <summary>
        /// Finds every pipe and cuts the filter at each one, except a pipe with a quote directly on
        /// both sides. That keeps a quoted "|" argument intact, as in split("|", 2).
        /// </summary>
        private IFilterNode GetRootFilterNode(string filter)
        {
            List<int> pipeIndexes = new List<int>();
            for (int i = filter.IndexOf('|'); i > -1; i = filter.IndexOf('|', i + 1))
            {
                pipeIndexes.Add(i);
            }

            List<string> filterStrings = new List<string>();
            if (pipeIndexes.Count == 0)
            {
                filterStrings.Add(filter);
            }
            else
            {
                var nodeStart = 0;

                foreach (var i in pipeIndexes)
                {
                    if (!(filter[i - 1] == '"' && filter[i + 1] == '"'))
                    {
                        filterStrings.Add(filter.Substring(nodeStart, i - nodeStart));
                        nodeStart = i + 1;
                    }
                }

                // The text after the last pipe that was cut becomes the final segment.
                filterStrings.Add(filter.Substring(nodeStart, filter.Length-nodeStart));
            }

            // Select is deferred, so each segment is parsed as the wrapping node enumerates it
            // during Execute, and parse errors surface from there.
            var filterNodes = filterStrings.Select(ExtractFilterNode);
            
            return new WrappingFilterNode(filterNodes);
        }

        /// <summary>
        /// Reads the leading name character by character until the first '(' or '['. It then tracks
        /// the nesting depth of that same bracket kind, and the text between the outermost pair
        /// becomes mainPart.
        /// </summary>
        private IFilterNode ExtractFilterNode(string s)
        {
            s = s.TrimStart(' ').TrimEnd(' ');
            var i = 0;
            var startIndex = 0;
            var paramDepth = 0;
            char startParentheses = '\0';
            char endParentheses = '\0';
            var mainPart = String.Empty;
            StringBuilder memberNameBuilder = new StringBuilder();
            while (i < s.Length)
            {
                var c = s[i];
                if (startParentheses == '\0')
                {
                    switch (c)
                    {
                        case '(':
                            startParentheses = '(';
                            endParentheses = ')';
                            break;
                        case '[':
                            startParentheses = '[';
                            endParentheses = ']';
                            break;
                        // Characters before any bracket form the member or method name. A segment
                        // with no bracket at all is therefore a member lookup, so a method must be
                        // written with parentheses, as toUpper().
                        default:
                            i++;
                            memberNameBuilder.Append(c);
                            continue;
                    }
                    paramDepth++;
                    startIndex = i;
                }
                else
                {
                    if (c == startParentheses)
                    {
                        paramDepth++;
                    }
                    if (c == endParentheses)
                    {
                        paramDepth--;
                    }
                    // When the depth returns to zero, the bracket contents are captured.
                    // Characters after the closing bracket are not added to the name.
                    if (startParentheses != '\0' && paramDepth == 0)
                    {
                        mainPart = s.Substring(startIndex + 1, i - startIndex - 1);
                    }
                }
                i++;
            }
            var memberName = memberNameBuilder.ToString();

            // An opening bracket with no matching close, such as "split(", fails here.
            if (paramDepth != 0)
            {
                throw new FilterHelperException("Failed to deconstruct filter. Unexpected end to placeholder.");
            }
            switch (startParentheses)
            {
                case '\0':
                    return new ContextLocatorFilterNode(memberName);
                case '(':
                    // Arguments are typed in order: an integer first, then a boolean, then a
                    // quoted string with its quotes removed, and otherwise the raw text. Each
                    // argument gets a fresh Guid as its name. Example: ("-", 2) gives the string
                    // "-" and the int 2.
                    var parameters = SplitArguments(mainPart).Select((v,index) =>
                    {
                        int intResult;
                        if (int.TryParse(v, out intResult)) return new FilterPrimitive<object>(Guid.NewGuid().ToString(), intResult);
                        bool boolResult;
                        if (bool.TryParse(v, out boolResult)) return new FilterPrimitive<object>(Guid.NewGuid().ToString(), boolResult);
                        var quoted = v.Trim(' ');
                        if (quoted.StartsWith("\"") && quoted.EndsWith("\"")) return new FilterPrimitive<object>(Guid.NewGuid().ToString(), quoted.Substring(1, quoted.Length - 2));
                        return new FilterPrimitive<object>(Guid.NewGuid().ToString(), v);
                    });
                    return new MethodFilterNode(memberName, parameters);
                case '[':
                    // Bracket access first looks up the member and then applies the property or
                    // index step to it.
                    var memberNode = new ContextLocatorFilterNode(memberName);
                    
                    IFilterNode secondPart;
                    // A quoted key such as user["email"] reads a property, and a bare integer such
                    // as items[0] reads a collection element. Anything else throws.
                    if (mainPart.StartsWith("\"") && mainPart.EndsWith("\""))
                    {
                        secondPart = new ObjectPropertyFilterNode(mainPart.Substring(1, mainPart.Length-2));
                    }
                    else
                    {
                        int index;
                        if (Int32.TryParse(mainPart, out index))
                        {
                            secondPart = new CollectionValueFilterNode(index);
                        }
                        else
                        {
                            throw new FilterHelperException("Failed to get index value. Not valid.");
                        }
                    }

                    return new WrappingFilterNode(new[] {memberNode, secondPart});
                default:
                    throw new ArgumentOutOfRangeException(nameof(startParentheses));
            }
        }

        /// <summary>
        /// Splits on commas that are outside double quotes. The quote characters stay in each part
        /// for the typing step, and empty parts are dropped, so "a,,b" gives two parts.
        /// </summary>
        private static List<string> SplitArguments(string s)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            var inQuotes = false;
            foreach (var c in s)
            {
                if (c == '"') inQuotes = !inQuotes;
                if (c == ',' && !inQuotes)
                {
                    if (current.Length > 0) parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0) parts.Add(current.ToString());
            return parts;
        }

        /// <summary>
        /// Uses a different pattern from Process: the placeholder body may not contain '}'.
        /// </summary>
        public static bool ContainsFilters(string input)
        {
            var matches = Regex.Matches(input, @"{{[^}]+}}");
            return matches.Count > 0;
        }
    }
}
