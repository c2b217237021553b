// Stand-in for Apitron PDF Kit (not served): a small reader of the PDF object syntax (ISO 32000-1,
// 7.2-7.5). Objects are found by scanning for "n g obj" (later definitions win, so incremental
// updates apply), object streams are unpacked, FlateDecode is the only stream filter decoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Apitron.PDF.Kit
{
    internal sealed class PdfName
    {
        public PdfName(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    internal sealed class PdfString
    {
        public PdfString(byte[] bytes) { Bytes = bytes; }
        public byte[] Bytes { get; }

        /// <summary>UTF-16BE with a byte order mark, else PDFDocEncoding (taken as Latin-1).</summary>
        public string Text => Bytes.Length >= 2 && Bytes[0] == 0xFE && Bytes[1] == 0xFF
            ? Encoding.BigEndianUnicode.GetString(Bytes, 2, Bytes.Length - 2)
            : Encoding.GetEncoding(28591).GetString(Bytes);
    }

    internal sealed class PdfRef
    {
        public PdfRef(int number, int generation) { Number = number; Generation = generation; }
        public int Number { get; }
        public int Generation { get; }
        public override string ToString() => Number + " " + Generation + " R";
    }

    internal sealed class PdfStream
    {
        public PdfStream(Dictionary<string, object> dictionary, byte[] raw) { Dictionary = dictionary; Raw = raw; }
        public Dictionary<string, object> Dictionary { get; }
        public byte[] Raw { get; }

        public byte[] Decode()
        {
            Dictionary.TryGetValue("Filter", out var filter);
            var filters = filter is List<object> list ? list : filter != null ? new List<object> { filter } : new List<object>();
            var data = Raw;
            foreach (var f in filters)
            {
                var name = (f as PdfName)?.Value;
                if (name != "FlateDecode" && name != "Fl")
                    throw new NotSupportedException("Stream filter " + name + " is not supported");
                data = Inflate(data);
            }
            return data;
        }

        private static byte[] Inflate(byte[] data)
        {
            // Skips the two byte zlib header that DeflateStream does not read.
            var offset = data.Length > 2 && (data[0] & 0x0F) == 8 ? 2 : 0;
            using (var input = new DeflateStream(new MemoryStream(data, offset, data.Length - offset), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }

    internal sealed class PdfFile
    {
        private static readonly Regex ObjectHeader = new Regex(@"(?<![0-9])(\d+)\s+(\d+)\s+obj\b", RegexOptions.Compiled);

        private readonly Dictionary<int, object> objects = new Dictionary<int, object>();

        public PdfFile(byte[] data)
        {
            Data = data;
            var text = Encoding.GetEncoding(28591).GetString(data);
            var objectStreams = new List<PdfStream>();
            PdfStream lastXRefStream = null;
            var position = 0;
            Match match;
            while ((match = ObjectHeader.Match(text, position)).Success)
            {
                var parser = new Parser(data, match.Index + match.Length);
                object value;
                try
                {
                    value = parser.ReadObject(true);
                }
                catch (FormatException)
                {
                    position = match.Index + match.Length;
                    continue;
                }
                objects[int.Parse(match.Groups[1].Value)] = value;
                if (value is PdfStream stream)
                {
                    var type = (stream.Dictionary.TryGetValue("Type", out var t) ? t as PdfName : null)?.Value;
                    if (type == "ObjStm")
                        objectStreams.Add(stream);
                    else if (type == "XRef")
                        lastXRefStream = stream;
                }
                position = Math.Max(parser.Position, match.Index + match.Length);
            }

            foreach (var stream in objectStreams)
                ReadObjectStream(stream);

            var trailerAt = text.LastIndexOf("trailer", StringComparison.Ordinal);
            if (trailerAt >= 0)
                Trailer = new Parser(data, trailerAt + 7).ReadObject(false) as Dictionary<string, object>;
            if ((Trailer == null || !Trailer.ContainsKey("Root")) && lastXRefStream != null)
                Trailer = lastXRefStream.Dictionary;
            if (Trailer == null)
                throw new FormatException("No PDF trailer found");
        }

        public byte[] Data { get; }

        public Dictionary<string, object> Trailer { get; }

        public object Resolve(object value)
        {
            // A reference to a missing object stands for null (ISO 32000-1, 7.3.10).
            for (var depth = 0; value is PdfRef reference && depth < 32; depth++)
                value = objects.TryGetValue(reference.Number, out var target) ? target : null;
            return value;
        }

        public object Get(Dictionary<string, object> dictionary, string key)
        {
            return dictionary != null && dictionary.TryGetValue(key, out var value) ? Resolve(value) : null;
        }

        public Dictionary<string, object> GetDictionary(Dictionary<string, object> dictionary, string key)
        {
            var value = Get(dictionary, key);
            return value as Dictionary<string, object> ?? (value as PdfStream)?.Dictionary;
        }

        private void ReadObjectStream(PdfStream stream)
        {
            byte[] content;
            try
            {
                content = stream.Decode();
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is InvalidDataException)
            {
                return;
            }
            var count = Convert.ToInt32(stream.Dictionary["N"]);
            var first = Convert.ToInt32(stream.Dictionary["First"]);
            var header = new Parser(content, 0);
            for (var i = 0; i < count; i++)
            {
                var number = Convert.ToInt32(header.ReadObject(false));
                var offset = Convert.ToInt32(header.ReadObject(false));
                // An object written directly in the file (a later update) wins over the packed one.
                if (!objects.ContainsKey(number))
                    objects[number] = new Parser(content, first + offset).ReadObject(false);
            }
        }

        private sealed class Parser
        {
            private readonly byte[] data;

            public Parser(byte[] data, int position)
            {
                this.data = data;
                Position = position;
            }

            public int Position { get; private set; }

            public object ReadObject(bool indirect)
            {
                var value = ReadValue();
                if (indirect && value is Dictionary<string, object> dictionary && PeekKeyword() == "stream")
                    return ReadStream(dictionary);
                return value;
            }

            private object ReadValue()
            {
                SkipWhitespace();
                if (Position >= data.Length)
                    throw new FormatException("Unexpected end of PDF data");
                var c = (char)data[Position];
                switch (c)
                {
                    case '/':
                        return ReadName();
                    case '(':
                        return ReadLiteralString();
                    case '[':
                        Position++;
                        var array = new List<object>();
                        while (true)
                        {
                            SkipWhitespace();
                            if (Position >= data.Length)
                                throw new FormatException("Unterminated array");
                            if (data[Position] == ']')
                            {
                                Position++;
                                return array;
                            }
                            array.Add(ReadValue());
                        }
                    case '<':
                        if (Position + 1 < data.Length && data[Position + 1] == '<')
                            return ReadDictionary();
                        return ReadHexString();
                }
                if (char.IsDigit(c) || c == '+' || c == '-' || c == '.')
                    return ReadNumberOrReference();
                var keyword = ReadKeyword();
                switch (keyword)
                {
                    case "true": return true;
                    case "false": return false;
                    case "null": return null;
                }
                throw new FormatException("Unexpected PDF token '" + keyword + "'");
            }

            private Dictionary<string, object> ReadDictionary()
            {
                Position += 2;
                var dictionary = new Dictionary<string, object>();
                while (true)
                {
                    SkipWhitespace();
                    if (Position + 1 >= data.Length)
                        throw new FormatException("Unterminated dictionary");
                    if (data[Position] == '>' && data[Position + 1] == '>')
                    {
                        Position += 2;
                        return dictionary;
                    }
                    var key = ReadValue() as PdfName ?? throw new FormatException("Dictionary key is not a name");
                    dictionary[key.Value] = ReadValue();
                }
            }

            private PdfStream ReadStream(Dictionary<string, object> dictionary)
            {
                ReadKeyword();
                if (Position < data.Length && data[Position] == '\r')
                    Position++;
                if (Position < data.Length && data[Position] == '\n')
                    Position++;
                var start = Position;
                var end = -1;
                if (dictionary.TryGetValue("Length", out var length) && length is double directLength)
                {
                    var candidate = start + (int)directLength;
                    var after = candidate;
                    while (after < data.Length && IsWhitespace(data[after]))
                        after++;
                    if (candidate <= data.Length && StartsWith(after, "endstream"))
                        end = candidate;
                }
                if (end < 0)
                {
                    // An indirect or wrong /Length: the data runs up to "endstream", less its end of line.
                    var at = IndexOf("endstream", start);
                    if (at < 0)
                        throw new FormatException("Unterminated stream");
                    end = at;
                    if (end > start && data[end - 1] == '\n')
                        end--;
                    if (end > start && data[end - 1] == '\r')
                        end--;
                }
                var raw = new byte[end - start];
                Array.Copy(data, start, raw, 0, raw.Length);
                Position = IndexOf("endstream", end) + "endstream".Length;
                return new PdfStream(dictionary, raw);
            }

            private object ReadNumberOrReference()
            {
                var number = ReadNumber();
                var saved = Position;
                if (number >= 0 && number == Math.Floor(number))
                {
                    SkipWhitespace();
                    if (Position < data.Length && char.IsDigit((char)data[Position]))
                    {
                        var generation = ReadNumber();
                        SkipWhitespace();
                        if (Position < data.Length && data[Position] == 'R' && (Position + 1 >= data.Length || IsDelimiterOrWhitespace(data[Position + 1])))
                        {
                            Position++;
                            return new PdfRef((int)number, (int)generation);
                        }
                    }
                }
                Position = saved;
                return number;
            }

            private double ReadNumber()
            {
                var start = Position;
                while (Position < data.Length && "+-.0123456789".IndexOf((char)data[Position]) >= 0)
                    Position++;
                var text = Encoding.ASCII.GetString(data, start, Position - start);
                if (text.StartsWith("--"))
                    text = text.Substring(1);
                return double.Parse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            }

            private PdfName ReadName()
            {
                Position++;
                var bytes = new List<byte>();
                while (Position < data.Length && !IsDelimiterOrWhitespace(data[Position]))
                {
                    if (data[Position] == '#' && Position + 2 < data.Length)
                    {
                        bytes.Add(Convert.ToByte(Encoding.ASCII.GetString(data, Position + 1, 2), 16));
                        Position += 3;
                    }
                    else
                    {
                        bytes.Add(data[Position++]);
                    }
                }
                return new PdfName(Encoding.UTF8.GetString(bytes.ToArray()));
            }

            private PdfString ReadLiteralString()
            {
                Position++;
                var bytes = new List<byte>();
                var depth = 1;
                while (Position < data.Length)
                {
                    var b = data[Position++];
                    if (b == '\\' && Position < data.Length)
                    {
                        var e = data[Position++];
                        switch ((char)e)
                        {
                            case 'n': bytes.Add((byte)'\n'); break;
                            case 'r': bytes.Add((byte)'\r'); break;
                            case 't': bytes.Add((byte)'\t'); break;
                            case 'b': bytes.Add((byte)'\b'); break;
                            case 'f': bytes.Add((byte)'\f'); break;
                            case '\r':
                                if (Position < data.Length && data[Position] == '\n')
                                    Position++;
                                break;
                            case '\n':
                                break;
                            default:
                                if (e >= '0' && e <= '7')
                                {
                                    var value = e - '0';
                                    for (var i = 0; i < 2 && Position < data.Length && data[Position] >= '0' && data[Position] <= '7'; i++)
                                        value = value * 8 + (data[Position++] - '0');
                                    bytes.Add((byte)value);
                                }
                                else
                                {
                                    bytes.Add(e);
                                }
                                break;
                        }
                        continue;
                    }
                    if (b == '(')
                        depth++;
                    else if (b == ')' && --depth == 0)
                        return new PdfString(bytes.ToArray());
                    bytes.Add(b);
                }
                throw new FormatException("Unterminated string");
            }

            private PdfString ReadHexString()
            {
                Position++;
                var digits = new StringBuilder();
                while (Position < data.Length && data[Position] != '>')
                {
                    if (!IsWhitespace(data[Position]))
                        digits.Append((char)data[Position]);
                    Position++;
                }
                Position++;
                if (digits.Length % 2 == 1)
                    digits.Append('0');
                var bytes = new byte[digits.Length / 2];
                for (var i = 0; i < bytes.Length; i++)
                    bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
                return new PdfString(bytes);
            }

            private string ReadKeyword()
            {
                SkipWhitespace();
                var start = Position;
                while (Position < data.Length && !IsDelimiterOrWhitespace(data[Position]))
                    Position++;
                return Encoding.ASCII.GetString(data, start, Position - start);
            }

            private string PeekKeyword()
            {
                var saved = Position;
                var keyword = ReadKeyword();
                Position = saved;
                return keyword;
            }

            private void SkipWhitespace()
            {
                while (Position < data.Length)
                {
                    if (data[Position] == '%')
                    {
                        while (Position < data.Length && data[Position] != '\n' && data[Position] != '\r')
                            Position++;
                    }
                    else if (IsWhitespace(data[Position]))
                    {
                        Position++;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            private bool StartsWith(int at, string keyword)
            {
                if (at + keyword.Length > data.Length)
                    return false;
                for (var i = 0; i < keyword.Length; i++)
                    if (data[at + i] != keyword[i])
                        return false;
                return true;
            }

            private int IndexOf(string keyword, int from)
            {
                for (var i = from; i + keyword.Length <= data.Length; i++)
                    if (StartsWith(i, keyword))
                        return i;
                return -1;
            }

            private static bool IsWhitespace(byte b) => b == 0 || b == 9 || b == 10 || b == 12 || b == 13 || b == 32;

            private static bool IsDelimiterOrWhitespace(byte b) => IsWhitespace(b) || "()<>[]{}/%".IndexOf((char)b) >= 0;
        }
    }
}
