// Stand-in for the SimpleJSON library (outside code that no registry serves): the nodes, parser and
// writer that the project's server clients and result classes call. JSONBinaryTag stays in the project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Parse(text);
        }
    }

    public abstract class JSONNode : IEnumerable
    {
        public virtual JSONNode this[string key] { get { return new JSONLazyCreator(this, key); } set { } }
        public virtual JSONNode this[int index] { get { return new JSONLazyCreator(this, null); } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }
        public virtual void Add(JSONNode item) { }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONClass AsObject { get { return this as JSONClass; } }

        public int AsInt
        {
            // When Value is not an integer, this stub falls back to AsFloat truncated, so "1.5"
            // gives 1; SimpleJSON's AsInt gives 0 for any text that int.TryParse rejects.
            get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (int)AsFloat; }
            set { SetNumber(value.ToString(CultureInfo.InvariantCulture)); }
        }
        public long AsLong
        {
            get { long v; return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long)AsFloat; }
            set { SetNumber(value.ToString(CultureInfo.InvariantCulture)); }
        }
        public float AsFloat
        {
            get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
            set { SetNumber(value.ToString("R", CultureInfo.InvariantCulture)); }
        }
        internal virtual void SetNumber(string text) { Value = text; }

        public IEnumerator GetEnumerator() { return Enumerate(); }
        protected virtual IEnumerator Enumerate() { return Children.GetEnumerator(); }

        public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }
        /// <summary>
        /// Gives the same compact text as ToString and ignores prefix; SimpleJSON's ToJSON writes
        /// indented output over several lines.
        /// </summary>
        public virtual string ToJSON(int prefix) { return ToString(); }
        internal abstract void Write(StringBuilder sb);

        public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

        public static bool operator ==(JSONNode a, object b)
        {
            // Comparing with a string compares Value in this stub; SimpleJSON's == compares by
            // reference, so there a node never equals a string.
            if (b is string) return !IsNull(a) && a.Value == (string)b;
            if (IsNull(a)) return b == null || (b is JSONNode && IsNull((JSONNode)b));
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }
        static bool IsNull(JSONNode n) { return ReferenceEquals(n, null) || n is JSONLazyCreator || (n is JSONData && ((JSONData)n).IsNull); }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>Parses JSON text; null when it does not parse.</summary>
        public static JSONNode Parse(string text)
        {
            if (text == null) return null;
            try
            {
                int pos = 0;
                JSONNode node = new Parser(text).ReadDocument(ref pos);
                return node;
            }
            catch (FormatException) { return null; }
        }

        class Parser
        {
            readonly string s;
            public Parser(string text) { s = text; }

            public JSONNode ReadDocument(ref int p)
            {
                JSONNode n = ReadValue(ref p);
                SkipWhite(ref p);
                if (p != s.Length) throw new FormatException();
                return n;
            }

            void SkipWhite(ref int p) { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

            char Peek(ref int p) { SkipWhite(ref p); if (p >= s.Length) throw new FormatException(); return s[p]; }

            JSONNode ReadValue(ref int p)
            {
                char c = Peek(ref p);
                if (c == '{')
                {
                    var obj = new JSONClass(); p++;
                    if (Peek(ref p) == '}') { p++; return obj; }
                    while (true)
                    {
                        if (Peek(ref p) != '"') throw new FormatException();
                        string key = ReadString(ref p);
                        if (Peek(ref p) != ':') throw new FormatException();
                        p++;
                        obj[key] = ReadValue(ref p);
                        c = Peek(ref p); p++;
                        if (c == '}') return obj;
                        if (c != ',') throw new FormatException();
                    }
                }
                if (c == '[')
                {
                    var arr = new JSONArray(); p++;
                    if (Peek(ref p) == ']') { p++; return arr; }
                    while (true)
                    {
                        arr.Add(ReadValue(ref p));
                        c = Peek(ref p); p++;
                        if (c == ']') return arr;
                        if (c != ',') throw new FormatException();
                    }
                }
                if (c == '"') return new JSONData(ReadString(ref p));
                int start = p;
                while (p < s.Length && "{}[],:\" \t\r\n".IndexOf(s[p]) < 0) p++;
                string word = s.Substring(start, p - start);
                double d;
                if (word == "true" || word == "false") return new JSONData(word, JSONData.Kind.Literal);
                if (word == "null") return new JSONData("", JSONData.Kind.Null);
                if (word.Length > 0 && double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return new JSONData(word, JSONData.Kind.Literal);
                throw new FormatException();
            }

            string ReadString(ref int p)
            {
                var sb = new StringBuilder();
                p++;
                while (true)
                {
                    if (p >= s.Length) throw new FormatException();
                    char c = s[p++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (p >= s.Length) throw new FormatException();
                    c = s[p++];
                    switch (c)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (p + 4 > s.Length) throw new FormatException();
                            sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber)); p += 4; break;
                        default: sb.Append(c); break;
                    }
                }
            }
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONLazyCreator(this, null); }
            set
            {
                if (index < 0 || index >= list.Count) list.Add(value); else list[index] = value;
            }
        }
        public override JSONNode this[string key] { get { return new JSONLazyCreator(this, null); } set { list.Add(value); } }
        public override IEnumerable<JSONNode> Children { get { return list; } }
        public override void Add(JSONNode item) { list.Add(item); }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                if (ReferenceEquals(list[i], null)) sb.Append("null"); else list[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string key]
        {
            get
            {
                int i = IndexOf(key);
                return i >= 0 ? items[i].Value : new JSONLazyCreator(this, key);
            }
            set
            {
                int i = IndexOf(key);
                if (i >= 0) items[i] = new KeyValuePair<string, JSONNode>(key, value);
                else items.Add(new KeyValuePair<string, JSONNode>(key, value));
            }
        }
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index].Value : new JSONLazyCreator(this, null); }
            set { if (index >= 0 && index < items.Count) items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value); }
        }
        public override IEnumerable<JSONNode> Children { get { return items.Select(kv => kv.Value); } }
        /// <summary>
        /// Adding to an object here stores the item under the empty key and replaces any earlier
        /// one; SimpleJSON adds it under a freshly generated key instead.
        /// </summary>
        public override void Add(JSONNode item) { this[""] = item; }
        protected override IEnumerator Enumerate() { return items.GetEnumerator(); }

        int IndexOf(string key) { return items.FindIndex(kv => kv.Key == key); }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, items[i].Key);
                sb.Append(':');
                if (ReferenceEquals(items[i].Value, null)) sb.Append("null"); else items[i].Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    /// <summary>A value: a string, or a number, boolean or null written without quotes.</summary>
    public class JSONData : JSONNode
    {
        internal enum Kind { Text, Literal, Null }
        string value;
        Kind kind;

        public JSONData(string value) : this(value, Kind.Text) { }
        internal JSONData(string value, Kind kind) { this.value = value; this.kind = kind; }
        internal bool IsNull { get { return kind == Kind.Null; } }

        public override string Value { get { return value; } set { this.value = value; kind = Kind.Text; } }
        internal override void SetNumber(string text) { value = text; kind = Kind.Literal; }

        internal override void Write(StringBuilder sb)
        {
            // Numbers, booleans and null are written unquoted in this stub, while SimpleJSON
            // writes every data node as a quoted string.
            if (kind == Kind.Text) WriteString(sb, value); else sb.Append(kind == Kind.Null ? "null" : value);
        }
    }

    /// <summary>
    /// What indexing a missing key or index gives: equal to null, and made a real node in its parent
    /// once something is assigned into it or added to it.
    /// </summary>
    internal class JSONLazyCreator : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;
        JSONNode made;

        /// <param name="key">The key in a parent object; null to append to a parent array.</param>
        public JSONLazyCreator(JSONNode parent, string key) { this.parent = parent; this.key = key; }

        T Make<T>(T node) where T : JSONNode
        {
            if (made != null) return (T)made;
            made = node;
            if (key == null) parent.Add(node); else parent[key] = node;
            return node;
        }

        public override JSONNode this[string k]
        {
            get { return made != null ? made[k] : new JSONLazyCreator(this, k); }
            set { if (made != null) made[k] = value; else Make(new JSONClass())[k] = value; }
        }
        public override JSONNode this[int index]
        {
            get { return made != null ? made[index] : new JSONLazyCreator(this, null); }
            set { if (made != null) made[index] = value; else Make(new JSONArray()).Add(value); }
        }
        public override void Add(JSONNode item)
        {
            if (made != null) made.Add(item); else Make(new JSONArray()).Add(item);
        }
        public override JSONArray AsArray { get { return made != null ? made.AsArray : Make(new JSONArray()); } }
        public override JSONClass AsObject { get { return made != null ? made.AsObject : Make(new JSONClass()); } }
        public override string Value
        {
            get { return made != null ? made.Value : ""; }
            set { if (made != null) made.Value = value; else Make(new JSONData(value)); }
        }
        internal override void SetNumber(string text) { if (made != null) made.SetNumber(text); else Make(new JSONData(text, JSONData.Kind.Literal)); }
        internal override void Write(StringBuilder sb) { if (made != null) made.Write(sb); else sb.Append("null"); }
    }
}
