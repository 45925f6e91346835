/*
 * Builds and searches trees of RestNode that mirror the shape of JSON data, built either from an
 * OpenAPI schema or from a sample JSON token. Generate walks a schema recursively and returns a
 * sample JToken together with a matching node tree, tying each property node to its JProperty so
 * its path can be read back; BuildTree walks an existing token and adds one node per property.
 * Each node keeps a flat search index of itself and the nodes registered below it, which lets
 * BuildTree find the node for a JSON path starting from the root. Nodes must be attached top-down
 * for that index to stay complete.
 */
using Microsoft.OpenApi;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.APIIntegration
{
    public class RestNode : IEnumerable<RestNode>
    {
        /// <summary>
        /// Each node's index starts with the node itself, so FindRestNode can match the node it is
        /// called on.
        /// </summary>
        public RestNode()
        {
            this.Children = new LinkedList<RestNode>();
            ElementsIndex = new LinkedList<RestNode>();
            ElementsIndex.Add(this);
        }

        public RestNode(string name)
        {
            this.Name = name;
            this.Children = new LinkedList<RestNode>();
            ElementsIndex = new LinkedList<RestNode>();
            ElementsIndex.Add(this);
        }

        public string Name { get; set; }
        public RestNode Parent { get; set; }

        public ICollection<RestNode> Children { get; set; }

        public bool IsPathParam { get; set; }

        public string PathParamName { get; set; }
        public string Path { get; set; }
        
        public string TokenPath
        {
            get
            {
                if (this.Token == null)
                {
                    return null;
                }
                else
                {
                    return this.Token.Path;
                }
            }
        }
        /// <summary>
        /// Uses the attached token's path when there is one, otherwise Path, and passes it through
        /// OpenAPIUtility.GeneratePathValue.
        /// </summary>
        public string MappingPath
        {
            get
            {
                if (this.Token == null)
                {
                    return OpenAPIUtility.GeneratePathValue(this.Path);
                }
                else
                {
                    return OpenAPIUtility.GeneratePathValue(this.Token.Path);
                }
            }
        }
        public IDictionary<string, IOpenApiExtension> Extensions {get; set;}

        public JToken Token { get; set; }

        public bool IsRoot { get { return Parent == null; } }

        public bool IsLeaf { get { return Children.Count == 0; } }

        /// <summary>
        /// Counts the steps up to the root by walking Parent recursively: a root is 0, its child 1,
        /// a grandchild 2.
        /// </summary>
        public int Level
        {
            get
            {
                if (this.IsRoot)
                    return 0;
                return Parent.Level + 1;
            }
        }

        /// <summary>
        /// Flat list of this node and every node later registered under it through AddChild, in
        /// registration order.
        /// </summary>
        private ICollection<RestNode> ElementsIndex { get; set; }

        public RestNode AddChild(string child)
        {
            RestNode childNode = new RestNode(child) { Parent = this };
            this.Children.Add(childNode);
            RegisterChildForSearch(childNode);
            return childNode;
        }

        /// <summary>
        /// Only the node passed in is registered in the indexes of this node and its ancestors;
        /// nodes already below it stay out of them, so a subtree built separately and attached
        /// later can be searched from here only as far as its top node.
        /// </summary>
        public RestNode AddChild(RestNode childNode)
        {
            childNode.Parent = this;
            this.Children.Add(childNode);
            RegisterChildForSearch(childNode);
            return childNode;
        }

        /// <summary>
        /// Searches the flat index in registration order, this node first, and returns the first
        /// match or null.
        /// </summary>
        public RestNode FindRestNode(Func<RestNode, bool> predicate)
        {
            return ElementsIndex.FirstOrDefault(predicate);
        }

        public IEnumerable<RestNode> FindRestNodes(Func<RestNode, bool> predicate)
        {
            return ElementsIndex.Where(predicate);
        }

        public void Traverse(Action<string> action)
        {
            action(Name);
            foreach (var child in Children)
                child.Traverse(action);
        }

        public void FillPath(JToken token)
        {
            foreach (var child in Children)
            {
                child.FillPath(token);
            }
        }

        public void FindNode(List<string> extensions)
        {
            foreach (var child in Children)
            {
                child.FindNode(extensions);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Yields this node, then each child's whole subtree in turn, giving a depth-first
        /// pre-order sequence.
        /// </summary>
        public IEnumerator<RestNode> GetEnumerator()
        {
            yield return this;
            foreach (var directChild in this.Children)
            {
                foreach (var anyChild in directChild)
                    yield return anyChild;
            }
        }

        /// <summary>
        /// The method has its own type parameter, which hides the class name inside it. It returns
        /// every path from Root to a leaf, where a leaf is an element whose Children function
        /// returns null or nothing: for A with children B and C, and B with child D, it yields [A,
        /// B, D] and then [A, C].
        /// </summary>
        public static IEnumerable<IEnumerable<RestNode>> ComputePaths<RestNode>(
            RestNode Root,
            Func<RestNode, IEnumerable<RestNode>> Children)
        {
            var Element = Children(Root);

            if (Element != null && Element.Any())
            {
                foreach (var child in Element)
                {
                    foreach (IEnumerable<RestNode> path in ComputePaths(child, Children))
                    {
                        yield return new RestNode[] { Root }.Concat(path);
                    }
                }
            }
            else
            {
                yield return new RestNode[] { Root };
            }
        }

        public IEnumerable<RestNode> GetLeafs()
        {
            if (this.Children.Count == 0)
            {
                yield return this;
            }
            else
            {
                foreach (var item in this.Children)
                {
                    foreach (var leaf in item.GetLeafs())
                    {
                        yield return leaf;
                    }
                }
            }
        }

        public static RestNode GetTree(OpenApiSchema schema)
        {
            var result = Generate(schema);
            return result.Item2;
        }

        /// <summary>
        /// The root gets Path "" because Json.NET gives the top-level token an empty path, so
        /// BuildTree's path lookups find the root for a top-level object or array.
        /// </summary>
        public static RestNode GetTree(JToken example)
        {
            var result = new RestNode();
            result.Path = "";
            BuildTree(result, null, example);
            return result;
        }

        /// <summary>
        /// Walks a token and adds a node for each property found. The node argument is the tree
        /// root and is searched by JSON path to find where new nodes go; childRow is the node
        /// already made for the current property. Values and null end the walk. Example: for
        /// {"a":{"b":1}}, a is added under the root with Path "a", the inner object's path "a" then
        /// finds that node, and b is added under it with Path "a.b".
        /// </summary>
        private static void BuildTree(RestNode node, RestNode childRow, JToken token)
        {
            if (token == null)
            {
                return;
            }

            if (token is JValue)
            {
                return;
            }

            // A property only fills in the node made for it, setting its JSON path and name.
            if (token is JProperty)
            {
                var prop = (JProperty)token;
                childRow.Path = prop.Path;
                if (prop.Value is JValue)
                {
                    childRow.Name = prop.Name;
                }
                else
                {
                    childRow.Name = prop.Name;
                }
                return;
            }

            if (token is JObject obj)
            {
                // Finds the node whose Path equals this object's path. For an object inside an
                // array the array's path is used instead, so in {"items":[{...},{...}]} the
                // properties of both elements go under the single items node, one child per
                // property per element.
                RestNode rowToadd = node.FindRestNode(n => obj.Path.Equals(n.Path));
                if (obj.Parent != null && obj.Parent.Type == JTokenType.Array)
                {
                    rowToadd = node.FindRestNode(n => obj.Parent.Path.Equals(n.Path));
                }

                foreach (JProperty prop in obj.Properties())
                {
                    RestNode row = null;
                    RestNode _row = null;
    
                    if (prop != null)
                    {
                        row = new RestNode();
                        rowToadd.AddChild(row);
                    }

                    // The child node is added before this call names it, and the value is walked
                    // after, so a nested container can find that child by its path.
                    BuildTree(node, row, prop);

                    if (prop.Value is JProperty)
                    {
                        _row = new RestNode();
                        rowToadd.AddChild(_row);
                    }
                    BuildTree(node, _row, prop.Value);
                }
            }
            else if (token is JArray array)
            {
                RestNode rowToAdd = node.FindRestNode(n => n.Path.Equals(array.Path));
                for (int i = 0; i < array.Count; i++)
                {
                    RestNode _row = null;

                    if (array[i] is JProperty)
                    {
                        _row = new RestNode();
                        rowToAdd.AddChild(_row);
                    }
                    BuildTree(node, _row, array[i]);
                }
            }
        }

        /// <summary>
        /// Returns a sample JSON token for the schema together with a node tree of the same shape.
        /// An object becomes a JObject with one named node per property, whose single child is the
        /// property's own subtree; an array gets one sample from Items plus one per AnyOf member of
        /// Items.
        /// </summary>
        public static (JToken, RestNode) Generate(OpenApiSchema schema)
        {
            JToken innerObject = null;
            RestNode innerRow = null;
            JToken initialToken = null;
            RestNode initialRow = null;
            // The allOf members' results are combined in initialToken and initialRow; they are
            // merged into the result after the switch.
            if (schema.AllOf != null)
            {
                foreach (OpenApiSchema item in schema.AllOf)
                {
                    (JToken, RestNode) content = Generate(item);
                    // Later members are merged into the first result only when it is a JContainer,
                    // with their nodes moved under initialRow; when the first result is a plain
                    // value, each later member replaces it.
                    if (initialToken is JContainer container)
                    {
                        container.Merge(content.Item1);
                        foreach (var child in content.Item2.Children)
                        {
                            initialRow.AddChild(child);
                        }
                    }
                    else
                    {
                        initialToken = content.Item1;
                        initialRow = content.Item2;
                    }
                }
            }

            switch (schema.Type)
            {
                case OpenAPIDataType.Object:
                    {
                        JObject obj = new JObject();
                        RestNode objRow = new RestNode();
                        if (schema.Properties != null)
                        {
                            foreach (var prop in schema.Properties)
                            {
                                var schemaName = TranslateNameToJson(prop.Key);
                                var content = Generate(prop.Value);
                                var token = content.Item1;
                                var row = content.Item2;
                                RestNode propRow = new RestNode(schemaName);
                                // The node keeps the property schema's extension dictionary, which
                                // may hold x- keys such as those in ExtensionProperties.
                                propRow.Extensions = prop.Value?.Extensions;
                                propRow.Name = schemaName;
                                propRow.AddChild(row);
                                objRow.AddChild(propRow);
                                obj.Add(schemaName, token);
                                // obj.Last is the JProperty just added, so the node's TokenPath
                                // follows that property's place in the sample.
                                propRow.Token = obj.Last;
                            }
                        }
                        innerObject = obj;
                        innerRow = objRow;
                        break;
                    }
                case OpenAPISchemaType.Array:
                    {
                        JArray arr = new JArray();
                        RestNode arrRow = new RestNode();
                        if (schema.Items != null)
                        {
                            var content = Generate(schema.Items);
                            var token = content.Item1;
                            var row = content.Item2;
                            if (token != null)
                            {
                                var content1 = Generate(schema.Items);
                                var token1 = content1.Item1;
                                var row1 = content1.Item2;
                                arr.Add(token1);
                                arrRow.AddChild(row1);
                            }
                        }

                        if (schema.Items?.AnyOf != null)
                        {
                            foreach (var item in schema.Items.AnyOf)
                            {
                                var content1 = Generate(item);
                                var token1 = content1.Item1;
                                var row1 = content1.Item2;
                                arr.Add(token1);
                                arrRow.AddChild(row1);
                            }
                        }

                        innerObject = arr;
                        innerRow = arrRow;
                        break;
                    }

                // Primitive samples are "" for strings, 1 for integers, false for booleans and 1.0
                // for numbers, each node named after its value; unknown or missing types get the
                // string sample.
                case OpenAPIDataType.String:
                    {
                        innerObject = new JValue("");
                        innerRow = new RestNode("");
                        break;
                    }
                case OpenAPIDataType.Integer:
                    {
                        innerObject = new JValue(1L);
                        innerRow = new RestNode("1");
                        break;
                    }
                case OpenAPIDataType.Bool:
                    {
                        innerObject = new JValue(false);
                        innerRow = new RestNode("false");
                        break;
                    }
                case OpenAPIDataType.Number:
                    {
                        innerObject = new JValue(1.0);
                        innerRow = new RestNode("1.0");
                        break;
                    }
                default:
                    innerObject = new JValue("");
                    innerRow = new RestNode("");
                    break;
            }

            // Combines the allOf result with the switch result. If the switch token has children,
            // such as an object with properties, the allOf token's children are inserted after its
            // last child and the allOf nodes go under innerRow's last child. Otherwise, as for an
            // allOf-only schema with no type that got the default "" value, the allOf token
            // replaces it and its nodes are added straight to innerRow.Children, bypassing
            // AddChild, so their Parent stays as it was and they are not indexed.
            if (initialToken != null && innerObject != null)
            {
                if (innerObject.Children().Count() > 0)
                {
                    innerObject.Children().Last()?.AddAfterSelf(initialToken.Children());
                    foreach (var item in initialRow.Children)
                    {
                        innerRow.Children.Last().AddChild(item);
                    }
                }
                else
                {
                    innerObject = initialToken;
                    foreach (var item in initialRow.Children)
                    {
                        innerRow.Children.Add(item);
                    }
                }
            }

            return (innerObject, innerRow);
        }

        /// <summary>
        /// Joins the first character with the rest, so the result equals name; a null or empty name
        /// throws.
        /// </summary>
        public static string TranslateNameToJson(string name)
        {
            return name.Substring(0, 1) + name.Substring(1);
        }

        /// <summary>
        /// Adds the node to this index and then recursively to every ancestor's, so the root's
        /// index holds each node registered below it.
        /// </summary>
        private void RegisterChildForSearch(RestNode node)
        {
            ElementsIndex.Add(node);
            Parent?.RegisterChildForSearch(node);
        }
    }
}
