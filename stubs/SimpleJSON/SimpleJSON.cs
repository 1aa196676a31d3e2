// Stand-in for the SimpleJSON library: a JSON tree with string and index access, where a missing
// key or index reads as a node that compares == null and, once assigned to, adds itself to its
// parent. Parsing hands on to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        // Null for text that is not JSON.
        public static JSONNode Parse(string aJSON)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(aJSON ?? ""))
                {
                    return From(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        obj[p.Name] = From(p.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        arr.items.Add(From(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return new JSONString(e.GetString());
                case JsonValueKind.Number:
                    return new JSONNumber(e.GetDouble());
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JSONBool(e.GetBoolean());
                default:
                    return new JSONNull();
            }
        }
    }

    public abstract class JSONNode
    {
        public virtual JSONNode this[string aKey]
        {
            // Any key of a node that is not an object reads here as a lazy node whose Value is "";
            // in SimpleJSON the base indexers return null itself.
            get { return new JSONLazyCreator(this, aKey); }
            set { }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this, aIndex); }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual bool IsObject
        {
            get { return false; }
        }

        public virtual bool IsNull
        {
            get { return false; }
        }

        public virtual int AsInt
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }

        internal abstract void Write(StringBuilder sb);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONString(s);
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null)
            {
                return ReferenceEquals(a, null) || a is JSONLazyCreator || a is JSONNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static void Quote(StringBuilder sb, string s)
        {
            sb.Append(JsonSerializer.Serialize(s));
        }
    }

    public class JSONObject : JSONNode
    {
        internal Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get { return items.TryGetValue(aKey, out JSONNode n) ? n : new JSONLazyCreator(this, aKey); }
            set { items[aKey] = value ?? new JSONNull(); }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override bool IsObject
        {
            get { return true; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> pair in items)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                Quote(sb, pair.Key);
                sb.Append(':');
                pair.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        internal List<JSONNode> items = new List<JSONNode>();

        // Setting index -1, or one past the end, appends.
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex] : new JSONLazyCreator(this, aIndex); }
            set
            {
                // A null value is stored as null here, and Write then fails on it; SimpleJSON
                // stores a JSONNull in its place.
                if (aIndex < 0 || aIndex >= items.Count)
                {
                    items.Add(value);
                }
                else
                {
                    items[aIndex] = value;
                }
            }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                items[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONString : JSONNode
    {
        string data;

        public JSONString(string aData)
        {
            data = aData;
        }

        public override string Value
        {
            get { return data; }
        }

        internal override void Write(StringBuilder sb)
        {
            Quote(sb, data);
        }
    }

    public class JSONNumber : JSONNode
    {
        double data;

        public JSONNumber(double aData)
        {
            data = aData;
        }

        public override string Value
        {
            get { return data.ToString("R", CultureInfo.InvariantCulture); }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(Value);
        }
    }

    public class JSONBool : JSONNode
    {
        bool data;

        public JSONBool(bool aData)
        {
            data = aData;
        }

        public override string Value
        {
            get { return data ? "true" : "false"; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(Value);
        }
    }

    /// <summary>
    /// Value reads as "" here, taken from JSONNode, while SimpleJSON's JSONNull gives "null".
    /// </summary>
    public class JSONNull : JSONNode
    {
        public override bool IsNull
        {
            get { return true; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }
    }

    // A missing key or index: it reads as null, and assigning to it (or to a key or index of it)
    // puts a new object or array in its place in the parent.
    internal class JSONLazyCreator : JSONNode
    {
        JSONNode parent;
        string key;
        int index;

        public JSONLazyCreator(JSONNode parent, string key)
        {
            this.parent = parent;
            this.key = key;
        }

        public JSONLazyCreator(JSONNode parent, int index)
        {
            this.parent = parent;
            this.index = index;
        }

        void Set(JSONNode node)
        {
            if (key != null)
            {
                parent[key] = node;
            }
            else
            {
                parent[index] = node;
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set
            {
                JSONObject obj = new JSONObject();
                obj[aKey] = value;
                Set(obj);
            }
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this, aIndex); }
            set
            {
                JSONArray arr = new JSONArray();
                arr[aIndex] = value;
                Set(arr);
            }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
