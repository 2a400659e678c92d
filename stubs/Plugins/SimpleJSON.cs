// Stand-in of the rest of the SimpleJSON plug-in (the project holds JSONBinaryTag): JSONNode.Parse,
// the string indexer, AsArray, and ToString as JSON text.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JsonNode node;
        JSONNode(JsonNode node) { this.node = node; }

        static JSONNode Wrap(JsonNode n) { return n == null ? null : new JSONNode(n); }

        public static JSONNode Parse(string aJSON) { return Wrap(JsonNode.Parse(aJSON)); }

        /// <summary>The member of an object, or null when the node is no object or has no such member.</summary>
        public JSONNode this[string aKey] { get { return node is JsonObject o && o.TryGetPropertyValue(aKey, out var v) ? Wrap(v) : null; } }

        public JSONArray AsArray { get { return node is JsonArray a ? new JSONArray(a.Select(Wrap).ToList()) : null; } }

        public override string ToString() { return node.ToJsonString(); }
    }

    public class JSONArray : IEnumerable<JSONNode>
    {
        readonly List<JSONNode> items;
        internal JSONArray(List<JSONNode> items) { this.items = items; }
        public IEnumerator<JSONNode> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
