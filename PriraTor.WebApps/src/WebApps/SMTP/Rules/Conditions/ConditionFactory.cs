/*
 * Turns a stored ConditionDefinition into an ICondition by pairing two closures. One pulls the
 * candidate strings for the property out of the envelope and the parsed content; the other tests
 * one string against the constraint. PropertyCondition drops the null values and matches when any
 * remaining value passes. A Matches pattern is compiled when the condition is created, so an
 * invalid pattern throws ArgumentException from Create. An unknown enum value throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MimeKit;

namespace PriraTor.WebApps.SMTP.Rules.Conditions
{
    /// <summary>
    /// Builds the test for a condition. An address property holds several values (the header
    /// addresses and the envelope's); the condition matches when any of them does.
    /// </summary>
    public class ConditionFactory : IConditionFactory
    {
        public ICondition Create(ConditionDefinition definition)
        {
            // A null Value becomes the empty string. Contains, StartsWith and EndsWith then pass
            // every non-null string, and an empty Matches pattern matches too.
            return new PropertyCondition(values(definition.Property), test(definition.Constraint, definition.Value ?? string.Empty));
        }

        private static Func<ReceivedMessage, MimeMessage, IEnumerable<string>> values(ConditionProperty property)
        {
            switch (property)
            {
                case ConditionProperty.FromAddress:
                    // The envelope sender follows the header addresses. Header From a@x with
                    // envelope sender b@y gives [a@x, b@y].
                    return (message, content) => content.From.Mailboxes.Select(m => m.Address)
                        .Concat(new[] { message.Sender });
                case ConditionProperty.ToAddress:
                    // Header To a, Cc b and envelope recipient c give [a, b, c]. Null Recipients
                    // adds nothing.
                    return (message, content) => content.To.Mailboxes
                        .Concat(content.Cc.Mailboxes)
                        .Concat(content.Bcc.Mailboxes)
                        .Select(m => m.Address)
                        .Concat(message.Recipients ?? new string[0]);
                case ConditionProperty.Subject:
                    return (message, content) => new[] { content.Subject };
                case ConditionProperty.Body:
                    // Either part is null when the message lacks it, and IsMatch skips it, so a
                    // text-only message is tested on its text alone.
                    return (message, content) => new[] { content.TextBody, content.HtmlBody };
                default:
                    throw new ArgumentOutOfRangeException(nameof(property), property, "Unknown message property");
            }
        }

        private static Func<string, bool> test(ConditionConstraint constraint, string value)
        {
            switch (constraint)
            {
                case ConditionConstraint.Contains:
                    // Ordinal comparison ignoring case, without culture rules.
                    return s => s.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                case ConditionConstraint.StartsWith:
                    return s => s.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                case ConditionConstraint.EndsWith:
                    return s => s.EndsWith(value, StringComparison.OrdinalIgnoreCase);
                case ConditionConstraint.Matches:
                    // The Regex is built once here and shared by every call of the returned test.
                    var regex = new Regex(value, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    return s => regex.IsMatch(s);
                default:
                    throw new ArgumentOutOfRangeException(nameof(constraint), constraint, "Unknown condition constraint");
            }
        }

        private class PropertyCondition : ICondition
        {
            private readonly Func<ReceivedMessage, MimeMessage, IEnumerable<string>> _values;
            private readonly Func<string, bool> _test;

            public PropertyCondition(Func<ReceivedMessage, MimeMessage, IEnumerable<string>> values, Func<string, bool> test)
            {
                _values = values;
                _test = test;
            }

            public bool IsMatch(ReceivedMessage message, MimeMessage content)
            {
                // Nulls are filtered first because every test dereferences its string. Any stops
                // at the first passing value, and a property with no non-null values never
                // matches.
                return _values(message, content).Where(v => v != null).Any(_test);
            }
        }
    }
}
