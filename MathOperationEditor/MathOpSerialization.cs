/*
 * Converts the math operations stored as XML child elements of an object instance's node into
 * MathOp objects for a list editor, and writes edited operations back. Load first fetches the
 * instance and dictionary variable lists, because every MathOp is built against them, then parses
 * each "Operation" child into a MathOp. Save removes every existing "Operation" child and appends
 * freshly serialized ones, then marks the instance dirty. The m_isLoading flag is shared between
 * the two: Save does nothing while Load is running. Each operation holds an operator, three
 * parameters, each either a constant or a variable, and a result, each with an optional ExposeAs
 * attribute.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.VariableList;

namespace MathOperationEditor
{
    public class MathOpSerialization : IMathOpSerialization
    {
        /// <summary>
        /// Token names double as XML element and attribute names through ToString(). ExposeAs is
        /// both the attribute name and the fallback token GetOperationNodes uses for element names
        /// that match no token, so those elements are never treated as operations.
        /// </summary>
        private enum ParseTokens
        {
            Operation,
            Param1,
            Param2,
            Param3,
            Result,
            Value,
            Variable,
            ExposeAs
        }

        /// <summary>
        /// Written before the upper-cased operator type on save and stripped again on load, so
        /// "MATH_OPERATION_X" maps to the enum member named "X".
        /// </summary>
        private const string MATH_OPERATION_PREFIX = "MATH_OPERATION_";

        /// <summary>
        /// True only inside Load's try block. If Save is called while Load is still filling the
        /// list, it returns without touching the node, so the node is not rewritten from a partly
        /// loaded list.
        /// </summary>
        private bool m_isLoading;

        /// <summary>
        /// Gets the list of variables available to be assigned to math operation parameters.
        /// </summary>
        public IVariableList ParamVariables { get; private set; }

        /// <summary>
        /// Gets the list of variables available to be assigned to math operation results.
        /// </summary>
        public IVariableList ResultVariables { get; private set; }

        /// <summary>
        /// Returns the the maximum number of operations that can be created in the instance.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public int GetMaxNumOperations(IObjectInstance instance)
        {
            // Returns 0 when the instance is null, its type definition is not found, or the
            // "Operation" field is missing or is not a composite field. Otherwise the result is
            // that field's MaxOccurs.
            if (instance != null)
            {
                var typeDefinition = instance.TypeDefinitions.FindTypeDefinition(instance.TypeName);
                if (typeDefinition != null)
                {
                    var fieldDefinition =
                        typeDefinition.FindFieldDefinition(ParseTokens.Operation.ToString()) as
                            ICompositeFieldDefinition;
                    if (fieldDefinition != null)
                    {
                        return fieldDefinition.MaxOccurs;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Loads the specified instance and retrieves list of operations.
        /// </summary>
        /// <param name="operations"></param>
        /// <param name="instance"></param>
        public void Load(WPFToolLib.List.IListEditor<MathOp> operations, IObjectInstance instance)
        {
            // Parsed operations are appended to whatever the editor list already holds; the list
            // is not cleared first. Any exception from parsing still propagates, but the finally
            // block resets m_isLoading first.
            if (instance != null)
            {
                try
                {
                    m_isLoading = true; // avoid updating data while loading, otherwise many cleanup might occur
                    // Must run before DeserializeMathOp, which passes ParamVariables and
                    // ResultVariables to each new MathOp.
                    LoadVariables(instance);
                    IEnumerable<XmlNode> nodes = GetOperationNodes(instance);
                    foreach (XmlNode node in nodes)
                    {
                        operations.Add(DeserializeMathOp(node));
                    }
                }
                finally
                {
                    m_isLoading = false;
                }
            }
        }        

        /// <summary>
        /// Saves the operations in the instance.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="operations"></param>
        public void Save(IObjectInstance instance, WPFToolLib.List.IListEditor<MathOp> operations)
        {
            // Requires instance.Node, since both removal and appending work on its children.
            if (m_isLoading == false && instance != null && instance.Node != null)
            {
                // GetOperationNodes returns a separate List rather than the live ChildNodes
                // collection, so removing nodes inside this loop does not disturb the enumeration.
                IEnumerable<XmlNode> nodes = GetOperationNodes(instance);
                foreach (XmlNode node in nodes)
                {
                    instance.Node.RemoveChild(node); // removes old math operations so that the new ones replace them
                }
                // New operations are appended after any non-operation children, in the editor's
                // list order.
                foreach (MathOp mathOp in operations.Items)
                {
                    instance.Node.AppendChild(SerializeMathOp(mathOp, instance.Node.OwnerDocument));
                }
                instance.MarkAsDirty();
            }
        }

        /// <summary>
        /// Gets the exopose as attribute value in the node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static string GetExposeAsAttributeValue(XmlNode node)
        {
            // A missing attribute yields null, so an ExposeAs written as empty is read back as
            // null, since serialization omits empty values.
            if (node.Attributes != null)
            {
                if (node.Attributes[ParseTokens.ExposeAs.ToString()] != null)
                {
                    return node.Attributes[ParseTokens.ExposeAs.ToString()].Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the math op type.
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private static MathOpType GetOpType(string op)
        {
            // Replace removes every occurrence of the prefix, not only a leading one. op must be
            // non-null: when the operation node has no inner "Operation" child, op stays null and
            // this call throws.
            MathOpTypes operation = rage.ToolLib.Enum<MathOpTypes>.Parse(op.Replace(MATH_OPERATION_PREFIX, string.Empty));
            return MathOpType.GetOp(operation);
        }

        /// <summary>
        /// Gets the list of operations.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private static IEnumerable<XmlNode> GetOperationNodes(IObjectInstance instance)
        {
            var nodes = new List<XmlNode>();
            foreach (XmlNode node in instance.Node.ChildNodes)
            {
                try
                {
                    // Names that are not tokens fall back to ExposeAs instead of throwing. Only
                    // direct children named "Operation" are collected; the catch only guards
                    // against parse errors.
                    var token = rage.ToolLib.Enum<ParseTokens>.TryParse(node.Name, false, ParseTokens.ExposeAs);
                    if (token == ParseTokens.Operation)
                    {
                        nodes.Add(node);
                    }
                }
                catch
                {
                }
            }
            return nodes;
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string GetParamValue(string variable, float value)
        {
            // A non-empty variable name wins over the numeric value. For example, variable "speed"
            // with value 2 gives "speed", while an empty variable with value 2.5 gives "2.5",
            // formatted with the current culture.
            return !string.IsNullOrEmpty(variable) ? variable : value.ToString();
        }

        /// <summary>
        /// Gets the content of the variable element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static string GetVariableContent(MathOpElement element)
        {
            // Constants and values equal to MathOpElement's default give an empty string, so the
            // Variable or Result element is written with empty text.
            if (element.IsConstant == false && MathOpElement.IsDefaultValue(element.Value) == false)
            {
                return element.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Parses the xml node for operation related information.
        /// </summary>
        /// <param name="operationNode"></param>
        /// <param name="op"></param>
        /// <param name="param1Node"></param>
        /// <param name="param2Node"></param>
        /// <param name="result"></param>
        private static void ParseOperationComponents(XmlNode operationNode, out string op, out string opExposedAs,
            out XmlNode param1Node,
            out XmlNode param2Node,
            out XmlNode param3Node,
            out string result, out string resultExposedAs)
        {
            // Every out value starts as null, so a component that is absent stays null for the
            // caller.
            op = null;
            opExposedAs = null;
            param1Node = null; param2Node = null; param3Node = null;
            result = null;
            resultExposedAs = null;
            // If a child appears more than once, the last one wins.
            foreach (XmlNode node in operationNode.ChildNodes)
            {
                try
                {
                    // Parse throws on a name that is not a token. The catch then stops the whole
                    // loop, so children after an unrecognised element are not read.
                    var token = rage.ToolLib.Enum<ParseTokens>.Parse(node.Name);
                    switch (token)
                    {
                        case ParseTokens.Operation:
                            op = node.InnerText;
                            opExposedAs = GetExposeAsAttributeValue(node);
                            break;
                        case ParseTokens.Param1:
                            param1Node = node;
                            break;
                        case ParseTokens.Param2:
                            param2Node = node;
                            break;
                        case ParseTokens.Param3:
                            param3Node = node;
                            break;
                        case ParseTokens.Result:
                            result = node.InnerText;
                            resultExposedAs = GetExposeAsAttributeValue(node);
                            break;
                    }
                }
                catch
                {
                    // Components already found before the failing child are kept.
                    break;
                }
            }
        }

        /// <summary>
        /// Parses the xml node for parameter related information.
        /// </summary>
        /// <param name="paramNode"></param>
        /// <param name="paramExposeAs"></param>
        /// <param name="value"></param>
        /// <param name="valueExposeAs" ></param>
        /// <param name="variable"></param>
        /// <param name="variableExposeAs"></param>
        private static void ParseParamComponents(XmlNode paramNode,
            out string paramExposeAs, out float value, out string valueExposeAs, out string variable,
            out string variableExposeAs)
        {
            // paramNode must not be null, since its Attributes are read at once. The other outs
            // default to 0 or null, so a missing Value or Variable child leaves these defaults.
            paramExposeAs = GetExposeAsAttributeValue(paramNode);
            value = 0.0f;
            valueExposeAs = null;
            variable = null;
            variableExposeAs = null;
            foreach (XmlNode node in paramNode.ChildNodes)
            {
                try
                {
                    var token = rage.ToolLib.Enum<ParseTokens>.Parse(node.Name);
                    switch (token)
                    {
                        case ParseTokens.Value:
                            // float.Parse uses the current culture, as does value.ToString() in
                            // GetParamValue. A text that fails to parse jumps to the catch, which
                            // ends the loop with value still 0.
                            value = float.Parse(node.InnerText);
                            valueExposeAs = GetExposeAsAttributeValue(node);
                            break;
                        case ParseTokens.Variable:
                            variable = node.InnerText;
                            variableExposeAs = GetExposeAsAttributeValue(node);
                            break;
                    }
                }
                catch
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Serializes the math operation to an xml node.
        /// </summary>
        /// <param name="mathOp"></param>
        /// <param name="ownerDocument"></param>
        /// <returns></returns>
        private static XmlNode SerializeMathOp(MathOp mathOp, XmlDocument ownerDocument)
        {
            // The outer element and the operator child are both named "Operation".
            // GetOperationNodes tells them apart only by depth, since it scans the instance node's
            // direct children.
            XmlElement node = ownerDocument.CreateElement(ParseTokens.Operation.ToString());
            if (string.IsNullOrEmpty(mathOp.ExposeAs) == false)
            {
                node.SetAttribute(ParseTokens.ExposeAs.ToString(), mathOp.ExposeAs);
            }

            XmlElement opNode = ownerDocument.CreateElement(ParseTokens.Operation.ToString());
            if (string.IsNullOrEmpty(mathOp.OperationExposeAs) == false)
            {
                opNode.SetAttribute(ParseTokens.ExposeAs.ToString(), mathOp.OperationExposeAs);
            }
            // The type name is upper-cased before the prefix is added, e.g. a type "X" is written
            // as "MATH_OPERATION_X".
            string op = string.Format("{0}{1}", MATH_OPERATION_PREFIX, mathOp.Operation.Type.ToString().ToUpper());
            opNode.AppendChild(ownerDocument.CreateTextNode(op));
            node.AppendChild(opNode);

            // Param1 to Param3 are always written, even when empty, with Value and Variable
            // children each.
            node.AppendChild(SerializeParam(ParseTokens.Param1, mathOp.Param1, ownerDocument));

            node.AppendChild(SerializeParam(ParseTokens.Param2, mathOp.Param2, ownerDocument));

            node.AppendChild(SerializeParam(ParseTokens.Param3, mathOp.Param3, ownerDocument));

            XmlElement result = ownerDocument.CreateElement(ParseTokens.Result.ToString());
            if (string.IsNullOrEmpty(mathOp.Result.ExposeAs) == false)
            {
                result.SetAttribute(ParseTokens.ExposeAs.ToString(), mathOp.Result.ExposeAs);
            }
            // A constant or default result is written as an empty Result element.
            result.AppendChild(ownerDocument.CreateTextNode(GetVariableContent(mathOp.Result)));
            node.AppendChild(result);

            return node;
        }

        /// <summary>
        /// Serializes the math operation parameter info to an xml node.
        /// </summary>
        /// <param name="paramToken"></param>
        /// <param name="paramElement"></param>
        /// <param name="ownerDocument"></param>
        /// <returns></returns>
        private static XmlNode SerializeParam(ParseTokens paramToken, MathOpElement paramElement, XmlDocument ownerDocument)
        {
            // The element name is the lower-cased token, e.g. Param1 becomes "param1".
            XmlElement node = ownerDocument.CreateElement(paramToken.ToString().ToLower());
            if (string.IsNullOrEmpty(paramElement.ExposeAs) == false)
            {
                node.SetAttribute(ParseTokens.ExposeAs.ToString(), paramElement.ExposeAs);
            }

            XmlElement value = ownerDocument.CreateElement(ParseTokens.Value.ToString());
            if (string.IsNullOrEmpty(paramElement.ValueExposeAs) == false)
            {
                value.SetAttribute(ParseTokens.ExposeAs.ToString(), paramElement.ValueExposeAs);
            }
            // A constant stores its text in Value, and a variable stores "0" there and its name in
            // Variable. For example, constant "3" gives Value "3" and an empty Variable, while
            // variable "speed" gives Value "0" and Variable "speed".
            string innerText = paramElement.IsConstant ? paramElement.Value : "0";
            value.AppendChild(ownerDocument.CreateTextNode(innerText));
            node.AppendChild(value);

            XmlElement variable = ownerDocument.CreateElement(ParseTokens.Variable.ToString());
            if (string.IsNullOrEmpty(paramElement.VariableExposeAs) == false)
            {
                variable.SetAttribute(ParseTokens.ExposeAs.ToString(), paramElement.VariableExposeAs);
            }
            variable.AppendChild(ownerDocument.CreateTextNode(GetVariableContent(paramElement)));
            node.AppendChild(variable);

            return node;
        }

        /// <summary>
        /// Deserializes the math operation xml node to a MathOp object.
        /// </summary>
        /// <param name="operationNode"></param>
        /// <returns></returns>
        private MathOp DeserializeMathOp(XmlNode operationNode)
        {
            // parse for values
            string op;
            string opExposeAs;
            XmlNode param1Node, param2Node, param3Node;
            string result, resultExposeAs;
            ParseOperationComponents(operationNode, out op, out opExposeAs, out param1Node, out param2Node, out param3Node,
                out result, out resultExposeAs);
            // Throws if op is null or its remainder is not a MathOpTypes name; Load does not catch
            // this.
            MathOpType opType = GetOpType(op);

            // initiate structures
            var mathOp = new MathOp(ResultVariables, ParamVariables) {Operation = opType, OperationExposeAs = opExposeAs};
            mathOp.ExposeAs = GetExposeAsAttributeValue(operationNode);
            // Result.Value is only set when the text is non-empty, so an empty Result keeps
            // whatever default the MathOp gives it.
            if (string.IsNullOrEmpty(result) == false)
            {
                mathOp.Result.Value = result;
            }
            mathOp.Result.ExposeAs = resultExposeAs;

            // initiate values for params
            string paramExposeAs;
            float paramValue;
            string paramValueExposeAs;
            string variable;
            string variableExposeAs;
            // The out variables are reused for all three parameters. ParseParamComponents resets
            // each one on entry, so values never carry over from the previous parameter.
            ParseParamComponents(param1Node, out paramExposeAs, out paramValue, out paramValueExposeAs,
                out variable,
                out variableExposeAs);
            // A parameter that stored a variable comes back as that variable name; otherwise the
            // parsed constant is turned back into text.
            mathOp.Param1.Value = GetParamValue(variable, paramValue);
            mathOp.Param1.ExposeAs = paramExposeAs;
            mathOp.Param1.ValueExposeAs = paramValueExposeAs;
            mathOp.Param1.VariableExposeAs = variableExposeAs;

            ParseParamComponents(param2Node, out paramExposeAs, out paramValue, out paramValueExposeAs,
                out variable,
                out variableExposeAs);
            mathOp.Param2.Value = GetParamValue(variable, paramValue);
            mathOp.Param2.ExposeAs = paramExposeAs;
            mathOp.Param2.ValueExposeAs = paramValueExposeAs;
            mathOp.Param2.VariableExposeAs = variableExposeAs;

            ParseParamComponents(param3Node, out paramExposeAs, out paramValue, out paramValueExposeAs,
                out variable,
                out variableExposeAs);
            mathOp.Param3.Value = GetParamValue(variable, paramValue);
            mathOp.Param3.ExposeAs = paramExposeAs;
            mathOp.Param3.ValueExposeAs = paramValueExposeAs;
            mathOp.Param3.VariableExposeAs = variableExposeAs;

            return mathOp;
        }

        /// <summary>
        /// Loads the variables.
        /// </summary>
        /// <param name="instance"></param>
        private void LoadVariables(IObjectInstance instance)
        {
            // Parameters draw from the instance's INSTANCE variables and results from its
            // DICTIONARY variables. Both calls pass null for their first two arguments.
            ParamVariables = instance.GetVariableList(null, null, VariableListType.INSTANCE);
            ResultVariables = instance.GetVariableList(null, null, VariableListType.DICTIONARY);
        }
    }
}
