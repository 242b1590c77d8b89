/*
 * Replaces each "{{ ... }}" span with the result of evaluating it against the context given at
 * construction. Process finds the spans, strips the braces and hands the inside to parse, which
 * cuts it into stages and turns each into a node; indexes go through parseIndex, and method
 * arguments through splitArguments and parseArgument. The node tree runs with a null input, and
 * only a result with a text form lands in the output. Each placeholder is parsed afresh, and a
 * malformed stage throws FilterHelperException out of Process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PriraTor.WebApps.Util.Exceptions;
using PriraTor.WebApps.Util.Filter.Data;

namespace PriraTor.WebApps.Util.Filter.Runtime
{
    /// <summary>
    /// Fills "{{ ... }}" placeholders in text from a filter context. A placeholder is a chain of
    /// stages joined by '|', each stage a member name (name), an indexed member (name["key"] or
    /// name[0]) or a method call (name(args)). Example: {{fields["ref"]|split("-",2)|toUpper()}}.
    /// </summary>
    public class FilterHelper
    {
        /// <summary>
        /// Lazy, so "{{a}} and {{b}}" gives two matches instead of one spanning both; '.' skips
        /// line breaks, so a placeholder cannot span lines.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"{{.+?}}", RegexOptions.Compiled);

        private readonly IFilterContext _context;

        public FilterHelper(IFilterContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Null gives null. Text outside placeholders is kept; a placeholder whose result has no
        /// text form (a missing member, an object or a list) becomes empty text.
        /// </summary>
        public async Task<string> Process(string input)
        {
            if (input == null)
            {
                return null;
            }

            var output = new StringBuilder();
            var offset = 0;
            foreach (Match match in Placeholder.Matches(input))
            {
                // Copies the literal text between the previous placeholder and this one; for "Hi
                // {{n}}!" that is "Hi ".
                output.Append(input, offset, match.Index - offset);
                // Drops the two braces on each side: "{{ name }}" leaves " name ", whose spaces
                // parseStage trims.
                var result = await parse(match.Value.Substring(2, match.Value.Length - 4)).Execute(_context, null);
                output.Append((result as IFilterStringable)?.ToString() ?? string.Empty);
                offset = match.Index + match.Length;
            }

            output.Append(input, offset, input.Length - offset);
            return output.ToString();
        }

        /// <summary>
        /// True when the text holds at least one placeholder. Null holds none.
        /// </summary>
        public static bool ContainsFilters(string input) => input != null && Placeholder.IsMatch(input);

        private static IFilterNode parse(string placeholder) =>
            new WrappingFilterNode(splitStages(placeholder).Select(parseStage));

        /// <summary>
        /// Splits on '|' outside quotes, so split("|",1) stays one stage.
        /// </summary>
        private static IEnumerable<string> splitStages(string placeholder)
        {
            var start = 0;
            var quoted = false;
            for (var i = 0; i < placeholder.Length; i++)
            {
                if (placeholder[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (placeholder[i] == '|' && !quoted)
                {
                    yield return placeholder.Substring(start, i - start);
                    start = i + 1;
                }
            }

            // The last stage is always yielded, even when empty: "a|" gives "a" and "", and the
            // empty one becomes a locator with an empty name.
            yield return placeholder.Substring(start);
        }

        private static IFilterNode parseStage(string stage)
        {
            stage = stage.Trim();
            // The first '(' or '[' decides the stage's kind; without either, the whole stage is a
            // member name.
            var open = stage.IndexOfAny(new[] {'(', '['});
            if (open < 0)
            {
                return new ContextLocatorFilterNode(stage);
            }

            var name = stage.Substring(0, open).Trim();
            if (stage[open] == '(')
            {
                if (stage[stage.Length - 1] != ')')
                {
                    throw new FilterHelperException($"Failed to deconstruct filter \"{stage}\". Unexpected end to placeholder.");
                }

                // The arguments are the text between the first '(' and the final ')': for
                // split("-",2) that is "-",2.
                return new MethodFilterNode(name, splitArguments(stage.Substring(open + 1, stage.Length - open - 2)).Select(parseArgument));
            }

            // One or more indexes follow the member name: fields["lines"][0]["qty"].
            var nodes = new List<IFilterNode> {new ContextLocatorFilterNode(name)};
            // Each pass needs a '[' at open and consumes up to its ']'; any text after a ']' that
            // is not another '[' throws. For fields["lines"][0] the nodes are the locator fields,
            // the property lines and the position 0.
            while (open < stage.Length)
            {
                var close = closingBracket(stage, open);
                if (stage[open] != '[' || close < 0)
                {
                    throw new FilterHelperException($"Failed to deconstruct filter \"{stage}\". Unexpected end to placeholder.");
                }

                nodes.Add(parseIndex(stage.Substring(open + 1, close - open - 1).Trim()));
                open = close + 1;
            }

            return new WrappingFilterNode(nodes);
        }

        /// <summary>
        /// Finds the ']' that closes the index starting at open, skipping any inside quotes, so
        /// name["a]b"] reads the key a]b; gives -1 when there is none.
        /// </summary>
        private static int closingBracket(string stage, int open)
        {
            var quoted = false;
            for (var i = open + 1; i < stage.Length; i++)
            {
                if (stage[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (stage[i] == ']' && !quoted)
                {
                    return i;
                }
            }

            return -1;
        }

        private static IFilterNode parseIndex(string index)
        {
            // A quoted index names an object property and an integer a list position; anything
            // else, such as name[key], throws.
            if (isQuoted(index))
            {
                return new ObjectPropertyFilterNode(index.Substring(1, index.Length - 2));
            }

            if (int.TryParse(index, out var position))
            {
                return new CollectionValueFilterNode(position);
            }

            throw new FilterHelperException($"Failed to get index value \"{index}\". Not valid.");
        }

        /// <summary>
        /// Splits on ',' outside quotes and drops empty arguments.
        /// </summary>
        private static IEnumerable<string> splitArguments(string arguments)
        {
            var start = 0;
            var quoted = false;
            // Runs one step past the end so the last argument is flushed at i == Length. Empty
            // pieces are dropped, so f(,1) yields only 1, which then becomes arg0.
            for (var i = 0; i <= arguments.Length; i++)
            {
                if (i < arguments.Length && arguments[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (i == arguments.Length || arguments[i] == ',' && !quoted)
                {
                    var argument = arguments.Substring(start, i - start).Trim();
                    if (argument.Length > 0)
                    {
                        yield return argument;
                    }

                    start = i + 1;
                }
            }
        }

        /// <summary>
        /// An argument is an integer, a boolean, a quoted string (quotes removed) or else raw text.
        /// </summary>
        private static IFilterData parseArgument(string argument, int position)
        {
            object value;
            // The checks run in this order, so 2 becomes a number and true a boolean, while "2"
            // stays text with its quotes removed.
            if (int.TryParse(argument, out var number))
            {
                value = number;
            }
            else if (bool.TryParse(argument, out var flag))
            {
                value = flag;
            }
            else if (isQuoted(argument))
            {
                value = argument.Substring(1, argument.Length - 2);
            }
            else
            {
                value = argument;
            }

            return new FilterPrimitive<object>("arg" + position, value);
        }

        private static bool isQuoted(string text) => text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"';
    }
}
