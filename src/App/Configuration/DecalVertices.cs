/*
 * Splits a delimited string into tokens while respecting nested brackets, and parses tokens as
 * numbers. The constructor strips one outer pair of brackets. NextToken then walks a shared read
 * position forward, so the numeric readers consume tokens in order.
 */
using UnityEngine;

namespace App.Configuration {
    public class ValueReader {
        private string source;
        private char openChar = '(';
        private char delimiter = ',';
        private char closeChar = ')';
        private int position = 0;

        public ValueReader(ref string input) {
            adjust(ref input);
        }
        public ValueReader(ref string input, char delim, char start, char end) {
            delimiter = delim;
            openChar = start;
            closeChar = end;
            adjust(ref input);
        }

        private void adjust(ref string input) {
            // Strips the first and last characters when the first is the open bracket: "(1,2)"
            // becomes "1,2".
            if(input.Length > 1 && input[0] == openChar) {
                source = input.Substring(1, input.Length - 2);
            }
            else {
                source = input;
            }
        }

        public bool HasMore() {
            return position < source.Length;
        }

        /// <summary>
        /// Trace of "a,(b,c),d": returns "a", then "(b,c)" because the inner comma sits at depth 1,
        /// then "d"; after that HasMore is false.
        /// </summary>
        public string NextToken() {
            if(position >= source.Length) return string.Empty;
            int depth = 0;
            int end = position;
            for(; end < source.Length; end++) {
                // A close bracket at depth 0 also ends a token, so a stray ')' acts as a
                // delimiter.
                if(depth == 0 && (source[end] == delimiter || source[end] == closeChar)) break;
                if(source[end] == openChar) depth++; else if(source[end] == closeChar) depth--;
            }
            string result = string.Empty;
            if(end > 0) result = source.Substring(position, end - position);
            // Steps past the delimiter that ended the token.
            position = end + 1;
            return result;
        }

        public double NextDouble() {
            // Doubles use the invariant culture, so '.' is always the decimal point. Once input is
            // exhausted, NextToken returns an empty string, and Convert rejects it with a
            // FormatException.
            return System.Convert.ToDouble(NextToken(), System.Globalization.CultureInfo.InvariantCulture);
        }

        public int NextInt() {
            return System.Convert.ToInt32(NextToken());
        }

        public long NextLong() {
            return System.Convert.ToInt64(NextToken());
        }
    }
}
