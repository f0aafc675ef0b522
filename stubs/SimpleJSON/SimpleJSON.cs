// Stand-in for the SimpleJSON script library (written from the game's calls, not the library's code):
// a loose JSON tree parsed with System.Text.Json. Values read as strings, numbers or booleans on demand;
// a missing member reads as null, and assigning to one (node["k"].AsInt = 1, array[n].AsInt = 1) adds it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
                return From(document.RootElement);
        }

        static JSONNode From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                        obj[property.Name] = From(property.Value);
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                        array.Add(From(item));
                    return array;
                case JsonValueKind.String:
                    return new JSONData(element.GetString(), false);
                case JsonValueKind.Null:
                    return new JSONData(null, false);
                default:
                    return new JSONData(element.GetRawText(), true);
            }
        }
    }

    public abstract class JSONNode : IEnumerable
    {
        public virtual JSONNode this[string key]
        {
            // Indexing a node that is neither object nor array gives a parentless placeholder,
            // where SimpleJSON gives null; assigning through it changes nothing, since Assign
            // finds no parent.
            get { return new JSONLazyCreator(null, key); }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONLazyCreator(null, null); }
            set { }
        }

        public virtual string Value
        {
            get { return null; }
            set { Assign(value, false); }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual void Add(JSONNode item)
        {
        }

        internal virtual void Assign(string value, bool bare)
        {
        }

        public virtual IEnumerator GetEnumerator()
        {
            yield break;
        }

        public int AsInt
        {
            get { return (int)AsDouble; }
            set { Assign(value.ToString(CultureInfo.InvariantCulture), true); }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
            set { Assign(value.ToString(CultureInfo.InvariantCulture), true); }
        }

        public double AsDouble
        {
            get
            {
                double result;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
            set { Assign(value.ToString(CultureInfo.InvariantCulture), true); }
        }

        public bool AsBool
        {
            get
            {
                bool result;
                // A value that is neither "true" nor "false" reads as whether its number is
                // non-zero, so "yes" reads false here; SimpleJSON instead gives true for any
                // non-empty value.
                return bool.TryParse(Value, out result) ? result : AsInt != 0;
            }
            set { Assign(value ? "true" : "false", true); }
        }

        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s, false);
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        internal abstract void Write(StringBuilder text);

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            Write(text);
            return text.ToString();
        }

        internal static void WriteString(StringBuilder text, string s)
        {
            text.Append(JsonSerializer.Serialize(s));
        }
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                // A missing key gives a JSONLazyCreator, and no == operator is defined here, so
                // that placeholder is not equal to null; SimpleJSON overloads == so that such a
                // placeholder compares equal to null.
                return members.TryGetValue(key, out node) ? node : new JSONLazyCreator(this, key);
            }
            set { members[key] = value; }
        }

        public override int Count
        {
            get { return members.Count; }
        }

        public override IEnumerator GetEnumerator()
        {
            return members.Values.GetEnumerator();
        }

        internal override void Write(StringBuilder text)
        {
            text.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> member in members)
            {
                if (!first)
                    text.Append(',');
                first = false;
                WriteString(text, member.Key);
                text.Append(':');
                member.Value.Write(text);
            }
            text.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : new JSONLazyCreator(this, null); }
            set
            {
                if (index >= 0 && index < items.Count)
                    items[index] = value;
                else
                    items.Add(value);
            }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override void Add(JSONNode item)
        {
            items.Add(item);
        }

        public override IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal override void Write(StringBuilder text)
        {
            text.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    text.Append(',');
                items[i].Write(text);
            }
            text.Append(']');
        }
    }

    // A string, number or boolean; bare values are written without quotes.
    public class JSONData : JSONNode
    {
        string value;
        bool bare;

        public JSONData(string value, bool bare)
        {
            this.value = value;
            this.bare = bare;
        }

        public override string Value
        {
            get { return value; }
            set { Assign(value, false); }
        }

        internal override void Assign(string value, bool bare)
        {
            this.value = value;
            this.bare = bare;
        }

        internal override void Write(StringBuilder text)
        {
            if (value == null)
                text.Append("null");
            else if (bare)
                text.Append(value);
            else
                WriteString(text, value);
        }
    }

    // A member or element that isn't there: it reads as null and is added to its parent when assigned.
    class JSONLazyCreator : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;

        public JSONLazyCreator(JSONNode parent, string key)
        {
            this.parent = parent;
            this.key = key;
        }

        internal override void Assign(string value, bool bare)
        {
            JSONData data = new JSONData(value, bare);
            if (parent is JSONClass obj)
                obj[key] = data;
            else if (parent is JSONArray array)
                array.Add(data);
        }

        internal override void Write(StringBuilder text)
        {
            text.Append("null");
        }
    }
}
