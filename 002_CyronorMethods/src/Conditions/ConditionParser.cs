/*
 * Turns condition text into an ICondition tree in two stages: Scan lazily splits the characters
 * into tokens, and the recursive-descent methods consume an array of those tokens by index, each
 * returning the index just past what it read. Keywords @and, @or and @not take a parenthesised,
 * comma-separated list of conditions, and any other @name takes key:value arguments whose keys are
 * also written with @ and whose values are quoted strings, for example @and(@os(@ver:"10"),
 * @not(@admin())). Leaf conditions are not built here; the name and argument dictionary are handed
 * to the injected ISimpleConditionBuilder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Methods.Conditions.Conditions;
using Cyronor.Methods.Conditions.Tokens;

namespace Cyronor.Methods.Conditions
{
    public class ConditionParser : IConditionParser
    {
        private readonly ISimpleConditionBuilder _simpleConditionBuilder;

        public ConditionParser(ISimpleConditionBuilder simpleConditionBuilder)
        {
            _simpleConditionBuilder = simpleConditionBuilder;
        }

        public ICondition Parse(string value)
        {
            return Parse(Scan(value.ToCharArray()));
        }


        private ICondition Parse(IEnumerable<Token> tokens)
        {
            // Materialising the tokens scans the whole input first, so a scanning error such as an
            // illegal character is reported before any grammar error.
            var ts = tokens.ToArray();
            var (newIndex, tr) = ParseCondition(ts, 0);
            // Anything left after one complete condition is rejected, so "@a() @b()" fails rather
            // than ignoring the second part.
            if (newIndex < ts.Length)
                throw ErrorCodes.ConditionParserError("Characters after condition");
            return tr;
        }

        private (int newOffset, ICondition cnd) ParseCondition(Token[] tokens, int index)
        {
            // Reached for empty or whitespace-only input.
            if (index >= tokens.Length) throw ErrorCodes.ConditionParserError("Empty condition");
            switch (tokens[index])
            {
                case AndToken _:
                    var (newOffsetAnd, andParams) = ParseConditionList(tokens, index + 1);
                    return (newOffsetAnd, new AndCondition(andParams.ToList()));
                case OrToken _:
                    var (newOffsetOr, orParams) = ParseConditionList(tokens, index + 1);
                    return (newOffsetOr, new OrCondition(orParams.ToList()));
                case NotToken _:
                    var (newOffsetNot, notParams) = ParseConditionList(tokens, index + 1);
                    var npL = notParams.ToList();
                    // An empty list is allowed for and/or, giving a condition with no children,
                    // but not must have exactly one child, so @not() and @not(@a(), @b()) both
                    // fail.
                    if (npL.Count != 1) throw ErrorCodes.ConditionParserError("Not requires exactly one argument");
                    return (newOffsetNot, new NotCondition(npL[0]));
                case IdToken idToken:
                    return ParseSimpleCondition(idToken, tokens, index + 1);
                default:
                    throw ErrorCodes.ConditionParserError("Unexpected token");
            }
        }

        // '(', condition [, condition] ')' 
        private (int newIndex, IEnumerable<ICondition> conditions) ParseConditionList(Token[] toks, int index)
        {
            if (!(toks[index] is BraceOpenToken))
            {
                throw ErrorCodes.ConditionParserError("'(' expected");
            }

            return DoParseConditionList(toks, index + 1, ImmutableList<ICondition>.Empty);
        }


        private (int newIndex, IEnumerable<ICondition> conditions) DoParseConditionList(Token[] toks, int index, ImmutableList<ICondition> acc)
        {
            // 'x)'
            if (toks[index] is BraceCloseToken) return (index + 1, acc);
            var (newOffset, condition) = ParseCondition(toks, index);

            var newAcc = acc.Add(condition);
            // Guards the lookahead below when the input ends right after a nested condition, such
            // as "@and(@a()".
            if (newOffset >= toks.Length) throw ErrorCodes.ConditionParserError("')' expected");

            return toks[newOffset] switch
            {
                BraceCloseToken _ => (newOffset + 1, newAcc),
                CommaToken _ => DoParseConditionList(toks, newOffset + 1, newAcc),
                _ => throw ErrorCodes.ConditionParserError("( 'or' expected")
            };
        }

        private (int, ICondition) ParseSimpleCondition(IdToken idToken, Token[] tokens, int index)
        {
            if (!(tokens[index] is BraceOpenToken))
            {
                throw ErrorCodes.ConditionParserError("'(' expected");
            }

            index++;

            var (newIndex, arguments) = ParseArguments(tokens, index, ImmutableDictionary<string, string>.Empty);

            // The builder receives the identifier as written, with its original case, since only
            // the keyword check uppercases it.
            return (newIndex, _simpleConditionBuilder.BuildSimpleCondition(idToken.Value, arguments));
        }

        private (int newIndex, ImmutableDictionary<string, string> arguments) ParseArguments(Token[] tokens, int index, ImmutableDictionary<string, string> acc)
        {
            if (tokens[index] is BraceCloseToken) return (index + 1, acc);
            return ParseNonEmptyArguments(tokens, index, acc);
        }

        private (int newIndex, ImmutableDictionary<string, string> arguments) ParseNonEmptyArguments(Token[] tokens, int index, ImmutableDictionary<string, string> acc)
        {
            var (newOffset, (key, value)) = ParseArgument(tokens, index);
            // A repeated key with a different value makes ImmutableDictionary.Add throw
            // ArgumentException; the same key with an equal value leaves the dictionary unchanged.
            var newAcc = acc.Add(key, value);
            return tokens[newOffset] switch
            {
                CommaToken _ => ParseNonEmptyArguments(tokens, newOffset + 1, newAcc),
                BraceCloseToken _ => (newOffset + 1, newAcc),
                _ => throw ErrorCodes.ConditionParserError("')' expected")
            };
        }

        private (int, KeyValuePair<string, string>) ParseArgument(Token[] tokens, int index)
        {
            // Keys come only from @-prefixed identifiers, so a key spelled and, or or not becomes
            // a keyword token and is rejected here.
            if (!(tokens[index] is IdToken id)) throw ErrorCodes.ConditionParserError("Identifier expected");
            index++;
            if (!(tokens[index] is ColonToken)) throw ErrorCodes.ConditionParserError("':' expected");
            index++;
            if (!(tokens[index] is StringToken st)) throw ErrorCodes.ConditionParserError("string expected");

            return (index + 1, new KeyValuePair<string, string>(id.Value, st.Value));
        }


        /// <summary>
        /// Whitespace separates tokens but is otherwise dropped; every character outside strings
        /// and identifiers must be one of ( ) : , or the token starters '"' and '@'.
        /// </summary>
        private IEnumerable<Token> Scan(char[] input)
        {
            var index = 0;
            while (true)
            {
                while (index < input.Length && char.IsWhiteSpace(input[index])) index++;

                if (index >= input.Length) yield break;

                Token token;
                switch (input[index])
                {
                    // The opening quote is skipped here, so ScanString starts on the first content
                    // character and returns the index after the closing quote.
                    case '"':
                        index++;
                        (index, token) = ScanString(input, index);
                        yield return token;
                        break;
                    case '@':
                        index++;
                        (index, token) = ScanIdentifier(input, index);
                        yield return token;
                        break;
                    case '(':
                        index++;
                        yield return new BraceOpenToken();
                        break;
                    case ')':
                        index++;
                        yield return new BraceCloseToken();
                        break;
                    case ':':
                        index++;
                        yield return new ColonToken();
                        break;
                    case ',':
                        index++;
                        yield return new CommaToken();
                        break;
                    default:
                        throw ErrorCodes.ConditionParserError($"Illegal character {input[index]}");
                }
            }
        }

        /// <summary>
        /// Builds the unescaped value one character at a time; a backslash must be followed by one
        /// of a b f n r t ' " or \, so "a\"b" yields a"b and "\x" throws.
        /// </summary>
        private (int, Token) ScanString(char[] str, int index)
        {
            var sb = new StringBuilder();
            for (;;)
            {
                if (index >= str.Length) throw ErrorCodes.ConditionParserError("Unterminated string constant");
                switch (str[index])
                {
                    case '"':
                        return (index + 1, new StringToken(sb.ToString()));
                    case '\\':
                        // A backslash as the last input character cannot start a complete escape.
                        if (index + 1 >= str.Length) throw ErrorCodes.ConditionParserError("Unterminated escape sequence");
                        sb.Append(str[index + 1] switch
                        {
                            'a' => '\a',
                            'b' => '\b',
                            'f' => '\f',
                            'n' => '\n',
                            'r' => '\r',
                            't' => '\t',
                            '\'' => '\'',
                            '"' => '"',
                            '\\' => '\\',
                            _ => throw ErrorCodes.ConditionParserError("Unknown escape sequence")
                        });
                        index += 2;
                        break;
                    default:
                        sb.Append(str[index]);
                        index++;
                        break;
                }
            }
        }

        private (int, Token) ScanIdentifier(char[] str, int index)
        {
            var sb = new StringBuilder();
            // Identifiers consist of letters, digits and underscores only and end at the first
            // other character, which the main scanner then handles.
            while (index < str.Length && (char.IsLetterOrDigit(str[index]) || str[index] == '_'))
            {
                sb.Append(str[index]);
                index++;
            }

            // Triggered by an '@' followed directly by another character, such as "@(" or a
            // trailing '@'.
            if (sb.Length == 0) throw ErrorCodes.ConditionParserError("Empty identifier");
            return (index, BuildToken(sb.ToString()));
        }

        private static Token BuildToken(string id)
        {
            // Keyword matching ignores case, so @AND and @And both start a conjunction, while
            // other names keep their spelling.
            return id.ToUpperInvariant() switch
            {
                "AND" => (Token) new AndToken(),
                "OR" => new OrToken(),
                "NOT" => new NotToken(),
                _ => new IdToken(id)
            };
        }
    }
}
