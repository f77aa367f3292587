using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using Rave.ParameterTransformEditor.CurveEditor.Curves;
using Rave.Types.Infrastructure.Interfaces.VariableList;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using rage.ToolLib;
using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;
using ParameterDestinations = Rave.CurveEditor2.ParameterDestinations;

namespace Rave.ParameterTransformEditor.Serialization
{
    /// <summary>
    /// Reads parameter transforms from an object's XML into the editor model and writes them back.
    /// Output ranges are converted between the units the editor shows and the units stored in XML,
    /// so every load and save must use the matching pair of conversions.
    /// </summary>
    public class ParameterTransformSerializer : IParameterTransformSerializer
    {
        #region Enums

        /// <summary>
        /// The different child elements of a ParameterTransform node, as defined by the static XML data for the "parameterTransform" type in "TypeData.xml".
        /// ie. ParameterTransform>InputVariable, ParameterTransform>InputRange, etc. Note that the "Min" and "Max" elements for InputRange, OutputRange, and TransformPoints are the same for each.
        /// </summary>
        private enum ParseTokens
        {
            ParameterTransform, // ParameterTransform
            InputVariable, // ParameterTransform>InputVariable
            InputRange, // ParameterTransform>InputRange
            Min, // ParameterTransform>InputRange>Min
            Max, // ParameterTransform>InputRange>Max
            Output, // ParameterTransform>Output
            InputSmoothRate, // ParameterTransform>Output>InputSmoothRate
            Destination, // ParameterTransform>Output>Destination
            OutputVariable, // ParameterTransform>Output>OutputVariable
            OutputRange, // ParameterTransform>Output>OutputRange
            TransformPoints, // ParameterTransform>Output>TransformPoints
            X, // ParameterTransform>Output>TransformPoints>X
            Y, // ParameterTransform>Output>TransformPoints>Y
            Padding // ParameterTransform>Output>Padding0, ParameterTransform>Output>Padding1, etc
        }
        #endregion

        #region Constants
        /// <summary>
        /// The format string for trailing decimal places on a floating point number to be serialized from the ParameterTransform object.
        /// This is used for all floating point numbers that are unlikely to hit the maximum float value. 10 decimal places are used in order to preserve data precision.
        /// </summary>
        private const string FORMAT_10_DECIMAL_PLACES = "{0:0.##########}";

        /// <summary>
        /// The format string for trailing decimal places on a floating point number to be serialized from the ParameterTransform object.
        /// This is only used for input smooth rate, which is a decimal value meant to be stored as an ushort*1000.
        /// </summary>
        private const string FORMAT_3_DECIMAL_PLACES = "{0:0.###}";

        #endregion

        #region Data

        /// <summary>
        /// Used to override OnParameterTransformModelChanged to prevent unnecessary re-entry into Save during Load. After disabling, make sure to set back to false.
        /// </summary>
        private bool m_isLoading;

        #endregion

        #region Properties

        /// <summary>
        /// The writeable variables for the type of the object being loaded. Available after Load.
        /// </summary>
        public IVariableList WriteableVariables
        {
            get;
            private set;
        }

        /// <summary>
        /// All the variables for the type of the object being loaded. Available after Load.
        /// </summary>
        public IVariableList AllVariables
        {
            get;
            private set;
        }

        /// <summary>
        /// Used for maximum limits on a ParameterTransform. Null signifies unlimited occurrences as per static XML data.
        /// </summary>
        public int? MaxInputs
        {
            get;
            private set;
        }

        /// <summary>
        /// Used for maximum limits on a ParameterTransform. Null signifies unlimited occurrences as per static XML data.
        /// </summary>
        public int? MaxCurves
        {
            get;
            private set;
        }

        /// <summary>
        /// Used for maximum limits on a ParameterTransform. Null signifies unlimited occurrences as per static XML data.
        /// </summary>
        public int? MaxControlPoints
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Load into the passed in model from the passed in object.
        /// </summary>
        /// <param name="model">The ParameterTransformModel to load into</param>
        /// <param name="objectInstance">The object containing the parameter transform</param>
        public void Load(IParameterTransformEditorModel model, IObjectInstance objectInstance)
        {
            if (objectInstance != null)
            {
                try
                {
                    // disable change handler to prevent unnecessary calls to save upon parse
                    m_isLoading = true;

                    // get static limit properties for the object type
                    SetLimits(objectInstance);

                    // get variables for the object type
                    LoadVariables(objectInstance);

                    List<string> failedTransformRemovals = new List<string>();
                    IEnumerable<XmlNode> parameterTransformNodes = GetParameterTransformNodes(objectInstance);
                    foreach (XmlNode parameterTransformNode in parameterTransformNodes)
                    {
                        XmlNode inputVariableNode;
                        XmlNode inputRangeNode;
                        IEnumerable<XmlNode> outputNodes = GetInputAndOutputNodes(parameterTransformNode, out inputVariableNode, out inputRangeNode);

                        // loop through all of the paramter transform nodes, parsing them and adding them to the ParameterTransformEditorModel
                        if (inputVariableNode != null && inputRangeNode != null)
                        {
                            // add the ParameterTransform object
                            string parameterTransformInputVariable = inputVariableNode.InnerText;

                            // An input variable that already failed once in this load is skipped,
                            // so a later transform node with the same input cannot bring back a
                            // transform that was removed.
                            if (!string.IsNullOrEmpty(parameterTransformInputVariable) && !failedTransformRemovals.Contains(parameterTransformInputVariable))
                            {
                                // The flag tells the model whether the input variable is one of
                                // the type's known variables. Unknown names are still added rather
                                // than dropped.
                                model.AddTransformFor(parameterTransformInputVariable, (AllVariables.FlatListLabels.Contains(parameterTransformInputVariable)));
                                ParameterTransform parameterTransform = model.GetTransformFor(parameterTransformInputVariable);

                                if (parameterTransform != null)
                                {
                                    // set the input range properties
                                    float parameterTransformInputMin;
                                    float parameterTransformInputMax;
                                    // Any Min or Max that is missing or cannot be parsed keeps its
                                    // default, 0 and 1.
                                    GetRangeLimits(inputRangeNode, out parameterTransformInputMin, out parameterTransformInputMax);
                                    parameterTransform.InputRange.SetMinAndMax(parameterTransformInputMin, parameterTransformInputMax);

                                    // add the parameter outputs
                                    if (!outputNodes.All(outputNode => CreateParameterOutput(parameterTransform, outputNode)))
                                    {
                                        // at least one curve in the transform failed, so we will remove the transform from our list
                                        ShowParseFailure(parameterTransformInputVariable);
                                        failedTransformRemovals.Add(parameterTransformInputVariable);
                                        // Removing the transform from the model also drops any
                                        // outputs that were already added before the failure.
                                        model.RemoveTransformFor(parameterTransformInputVariable);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // re-enable change handler
                    m_isLoading = false;
                }
            }
        }

        /// <summary>
        /// Save from the passed in model into the passed in key/value datastore.
        /// </summary>
        /// <param name="objectInstance">The object containing the parameter transform</param>
        /// <param name="model">The ParameterTransformModel to save from</param>
        public void Save(IObjectInstance objectInstance, IParameterTransformEditorModel model)
        {
            // Save is skipped while loading, because building the model raises change
            // notifications that would otherwise rewrite the XML halfway through the parse.
            if (!m_isLoading && objectInstance != null && objectInstance.Node != null)
            {
                // remove any pre-existing parameter transform nodes from the xml (may be more than 1 in general)
                IEnumerable<XmlNode> existingParameterTransformNodes = GetParameterTransformNodes(objectInstance);
                // The nodes to remove were first copied into a list. Removing children while
                // enumerating ChildNodes directly would skip nodes.
                foreach (XmlNode existingNode in existingParameterTransformNodes)
                {
                    objectInstance.Node.RemoveChild(existingNode);
                }

                // serialize each of the new parameter transforms
                foreach (ParameterTransform parameterTransform in model.Transforms)
                {
                    // Every transform is written again from the model, so any XML under the old
                    // transform nodes that the model does not hold is lost.
                    objectInstance.Node.AppendChild(SerializeParameterTransform(parameterTransform, objectInstance.Node.OwnerDocument));
                }

                // The object is marked dirty even when the model has no transforms, because the
                // old nodes were removed either way.
                objectInstance.MarkAsDirty();
            }
        }

        /// <summary>
        /// Tells the user a transform could not be read (kept apart from Load so that Load's logic runs
        /// where WPF can't be loaded).
        /// </summary>
        private static void ShowParseFailure(string parameterTransformInputVariable)
        {
            MessageBox.Show(string.Format("Failed to parse ParameterTransform for input variable: \"{0}\".{1}This ParameterTransform will be removed.", parameterTransformInputVariable, Environment.NewLine), "Parse Failure", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Returns all the nodes in the XML data belonging to the ParameterTransform element for an object.
        /// Don't return the XmlDocument's copy to be consistent. XmlNodes are all references, so children modifications are reflected in all lists they belong to.
        /// </summary>
        /// <param name="objectInstance">The object instance to retrieve the ParameterTransform from</param>
        private static IEnumerable<XmlNode> GetParameterTransformNodes(IObjectInstance objectInstance)
        {
            // Returns a List rather than a lazy query. Save removes these nodes from the same
            // parent, and a lazy query over ChildNodes would be changing while it runs.
            List<XmlNode> parameterTransformNodeList = new List<XmlNode>();

            foreach (XmlNode childNode in objectInstance.Node.ChildNodes)
            {
                try
                {
                    // Destination is the fallback only because it is not ParameterTransform, so
                    // any unrecognised name simply fails the check below.
                    ParseTokens nodeTag = Enum<ParseTokens>.TryParse(childNode.Name, true, ParseTokens.Destination);
                    if (nodeTag == ParseTokens.ParameterTransform)
                    {
                        // get the ParameterTransform element
                        parameterTransformNodeList.Add(childNode);
                    }
                }
                catch
                {
                    // artist may have taken a custom note, ignore
                }
            }

            // The list keeps the order the nodes have in the document. Load uses that order, so
            // when two transforms share an input, only the first one is parsed.
            return parameterTransformNodeList;
        }

        /// <summary>
        /// Serialize a float value based on its destination type.
        /// </summary>
        /// <param name="val">A float value to be serialized</param>
        /// <param name="destination">What this value represents</param>
        /// <returns>The serialized value</returns>
        public static float SerializeOutputRangeValue(float val, ParameterDestinations destination)
        {
            // Converts editor units to stored units. Volume in dB becomes a linear gain: -6 dB
            // gives 10^(-0.3), about 0.501. Pitch in semitones becomes a frequency ratio: 12 gives
            // 2. Pan in degrees is divided by 360. Filter frequency is divided by 24000, so 12000
            // gives 0.5.
            switch (destination)
            {
                case ParameterDestinations.Volume:
                    return (float)Math.Pow((double)10, (double)(val / 20));
                case ParameterDestinations.Pitch:
                    return (float)Math.Pow((double)2, (double)(val / 12));
                case ParameterDestinations.Pan:
                    return val / 360;
                case ParameterDestinations.Lpf:
                case ParameterDestinations.Hpf:
                    return val / 24000f;
                // Each case here must match the inverse case in DeserializeOutputRangeValue, or
                // values will drift each time they go through a save and a load.
                default:
                    // Everything else just passes through unchanged.
                    return val;
            }
        }

        /// <summary>
        /// Loop through the ParameterTransform's child nodes and find their serialized data.
        /// </summary>
        private static XmlNode SerializeParameterTransform(ParameterTransform parameterTransform, XmlDocument ownerDocument)
        {
            // Create the parent ParameterTransform node
            XmlElement parameterTransformNode = ownerDocument.CreateElement(ParseTokens.ParameterTransform.ToString());

            // ParameterTransform>InputVariable
            XmlElement inputVariableNode = ownerDocument.CreateElement(ParseTokens.InputVariable.ToString());
            inputVariableNode.AppendChild(ownerDocument.CreateTextNode(parameterTransform.InputVariable));
            parameterTransformNode.AppendChild(inputVariableNode);

            // ParameterTransform>InputRange
            XmlNode inputRangeNode = CreateRangeNode(ParseTokens.InputRange, parameterTransform.InputRange.Min, parameterTransform.InputRange.Max, ownerDocument);
            parameterTransformNode.AppendChild(inputRangeNode);

            // ParameterTransform>Output
            foreach (ParameterTransformOutput output in parameterTransform.Outputs)
            {
                XmlNode outputNode = CreateOutputNode(output, ownerDocument);
                parameterTransformNode.AppendChild(outputNode);
            }

            return parameterTransformNode;
        }

        /// <summary>
        /// Create an XML element for RAVE to use when saving a curve item to the data store.
        /// </summary>
        /// <returns>The XML element that will be saved to the key value data store</returns>
        private static XmlNode CreateOutputNode(ParameterTransformOutput output, XmlDocument ownerDocument)
        {
            XmlElement outputNode = ownerDocument.CreateElement(ParseTokens.Output.ToString());

            // ParameterTransform>Output>InputSmoothRate
            XmlElement inputSmoothRateNode = ownerDocument.CreateElement(ParseTokens.InputSmoothRate.ToString());
            string inputSmoothRateValue = string.Format(FORMAT_3_DECIMAL_PLACES, output.InputSmoothRate.GetAdjustedRate());
            inputSmoothRateNode.AppendChild(ownerDocument.CreateTextNode(inputSmoothRateValue));
            outputNode.AppendChild(inputSmoothRateNode);

            // ParameterTransform>Output>Destination
            XmlElement destinationNode = ownerDocument.CreateElement(ParseTokens.Destination.ToString());
            // Load removes this prefix and parses the rest as the enum name. The upper-casing only
            // round-trips if that parse ignores case.
            string destinationValue = "PARAM_DESTINATION_" + output.Destination.ToString().ToUpper();
            destinationNode.AppendChild(ownerDocument.CreateTextNode(destinationValue));
            outputNode.AppendChild(destinationNode);

            // Padding
            for (byte i = 0; i < 3; ++i)
            {
                AddPaddingNode(outputNode, ownerDocument, i);
            }

            // ParameterTransform>Output>OutputVariable
            XmlElement outputVariableNode = ownerDocument.CreateElement(ParseTokens.OutputVariable.ToString());
            // Only the Variable destination writes a variable name. For every other destination
            // the element is written empty but is still present.
            string outputVariableValue = (output.Destination == ParameterDestinations.Variable ? output.OutputVariable : string.Empty);
            outputVariableNode.AppendChild(ownerDocument.CreateTextNode(outputVariableValue));
            outputNode.AppendChild(outputVariableNode);

            // ParameterTransform>Output>OutputRange
            var serializedMin = SerializeOutputRangeValue(output.OutputRange.Min, output.Destination);
            var serializedMax = SerializeOutputRangeValue(output.OutputRange.Max, output.Destination);
            XmlNode outputRangeNode = CreateRangeNode(ParseTokens.OutputRange, 
                                                      serializedMin, 
                                                      serializedMax,
                                                      ownerDocument);
            outputNode.AppendChild(outputRangeNode);

            // ParameterTransform>Output>TransformPoints
            ICurve curve = output.CurveEvaluator.Curve;
            // Each control point gets its own TransformPoints element. Load adds them back in this
            // same order.
            foreach (ControlPoint controlPoint in curve.ControlPoints)
            {
                AddControlPointNode(outputNode, ownerDocument, controlPoint);
            }

            return outputNode;
        }

        /// <summary>
        /// Finish creating XML nodes from the range data.
        /// </summary>
        private static XmlNode CreateRangeNode(ParseTokens rangeToken, float min, float max, XmlDocument ownerDocument)
        {
            XmlElement rangeNode = ownerDocument.CreateElement(rangeToken.ToString());

            XmlElement minNode = ownerDocument.CreateElement(ParseTokens.Min.ToString());
            // At most 10 decimal places, with trailing zeros dropped, so 0.5 is written as "0.5".
            minNode.AppendChild(ownerDocument.CreateTextNode(string.Format(FORMAT_10_DECIMAL_PLACES, min)));
            rangeNode.AppendChild(minNode);

            XmlElement maxNode = ownerDocument.CreateElement(ParseTokens.Max.ToString());
            maxNode.AppendChild(ownerDocument.CreateTextNode(string.Format(FORMAT_10_DECIMAL_PLACES, max)));
            rangeNode.AppendChild(maxNode);

            return rangeNode;
        }

        /// <summary>
        /// The runtime currently uses padding elements to cast the parameter transforms to the correct class.
        /// </summary>
        private static void AddPaddingNode(XmlNode outputNode, XmlDocument ownerDocument, int index)
        {
            // The name is lower-cased with the index appended, giving padding0, padding1 and
            // padding2.
            XmlElement paddingNode = ownerDocument.CreateElement(string.Format("{0}{1}", ParseTokens.Padding.ToString().ToLower(), index));
            paddingNode.AppendChild(ownerDocument.CreateTextNode("0"));
            outputNode.AppendChild(paddingNode);
        }

        /// <summary>
        /// Add an XML element representing a control point (transform point) to the output node.
        /// </summary>
        private static void AddControlPointNode(XmlNode outputNode, XmlDocument ownerDocument, ControlPoint controlPoint)
        {
            // ParameterTransform>Output>TransformPoints
            XmlElement transformPointsNode = ownerDocument.CreateElement(ParseTokens.TransformPoints.ToString());

            // ParameterTransform>Output>TransformPoints>X
            XmlElement xNode = ownerDocument.CreateElement(ParseTokens.X.ToString().ToLower());
            string xValue = string.Format(FORMAT_10_DECIMAL_PLACES, controlPoint.X);
            xNode.AppendChild(ownerDocument.CreateTextNode(xValue));
            transformPointsNode.AppendChild(xNode);

            // ParameterTransform>Output>TransformPoints>Y
            XmlElement yNode = ownerDocument.CreateElement(ParseTokens.Y.ToString().ToLower());
            string yValue = string.Format(FORMAT_10_DECIMAL_PLACES, controlPoint.Y);
            yNode.AppendChild(ownerDocument.CreateTextNode(yValue));
            transformPointsNode.AppendChild(yNode);

            outputNode.AppendChild(transformPointsNode);
        }

        /// <summary>
        /// Deserialize a float value based on its destination type.
        /// </summary>
        /// <param name="val">A float value to be deserialized</param>
        /// <param name="destination">What this XML value represents</param>
        /// <returns>The deserialized value</returns>
        public static float DeserializeOutputRangeValue(float val, ParameterDestinations destination)
        {
            // The inverse of SerializeOutputRangeValue. A gain of 0.501 comes back as about -6 dB,
            // and a ratio of 2 comes back as 12 semitones. A stored value of 0 or below gives
            // negative infinity or NaN for Volume and Pitch.
            switch (destination)
            {
                case ParameterDestinations.Volume:
                    // Log10(x)=ln(x)/ln(10)
                    return (float)(Math.Log10(val) * 20);
                case ParameterDestinations.Pitch:
                    // Log2(x)=ln(x)/ln(2)
                    return (float)(Math.Log(val, 2) * 12);
                case ParameterDestinations.Pan:
                    return val * 360;
                case ParameterDestinations.Lpf:
                case ParameterDestinations.Hpf:
                    return val * 24000f;
                default:
                    // Everything else just passes through unchanged.
                    return val;
            }
        }

        /// <summary>
        /// Fill in the maximum limits properties on the ParameterTransform.
        /// </summary>
        private void SetLimits(IObjectInstance objectInstance)
        {
            // The limits are cleared first, so if the type lookup stops early, all three stay
            // null, which means no limit.
            MaxControlPoints = null;
            MaxCurves = null;
            MaxInputs = null;

            var objectType = objectInstance.TypeDefinitions.FindTypeDefinition(objectInstance.TypeName);
            if (objectType == null)
            {
                return;
            }
            var parameterTransform = objectType.FindFieldDefinition("ParameterTransform") as ICompositeFieldDefinition;
            if (parameterTransform == null)
            {
                return;
            }
            var output = parameterTransform.FindFieldDefinition("Output") as ICompositeFieldDefinition;
            if (output == null)
            {
                return;
            }
            var transformPoints = output.FindFieldDefinition("TransformPoints") as ICompositeFieldDefinition;
            if (transformPoints == null)
            {
                return;
            }

            // The limits are only set when the whole chain down to TransformPoints resolves.
            // Otherwise none of them is set.
            MaxInputs = parameterTransform.MaxOccurs;
            MaxCurves = output.MaxOccurs;
            MaxControlPoints = transformPoints.MaxOccurs;
        }

        /// <summary>
        /// Set the AllVariables and WriteableVariables properties.
        /// </summary>
        private void LoadVariables(IObjectInstance objectInstance)
        {
            AllVariables = objectInstance.GetVariableList(null, null, Rave.Types.Infrastructure.Enums.VariableListType.AllVariables);
            WriteableVariables = objectInstance.GetVariableList(null, null, Rave.Types.Infrastructure.Enums.VariableListType.Writable);
        }

        /// <summary>
        /// Returns the nodes in a parameter transform that represent the output data for each curve, along with the input range and the input variable.
        /// </summary>
        /// <param name="parameterTransformNode">The parent  node of the parameter transform node being analyzed</param>
        /// <param name="inputVariableNode">The element node representing the input variable for the ParameterTransform</param>
        /// <param name="inputRangeNode">The element node representing the input range for the ParameterTransform</param>
        /// <returns>The collection of curve data nodes from the passed in parameterTransformNode</returns>
        private static IEnumerable<XmlNode> GetInputAndOutputNodes(XmlNode parameterTransformNode, out XmlNode inputVariableNode, out XmlNode inputRangeNode)
        {
            inputVariableNode = null;
            inputRangeNode = null;
            List<XmlNode> outputs = new List<XmlNode>();

            foreach (XmlNode childNode in parameterTransformNode.ChildNodes)
            {
                try
                {
                    // Padding is the fallback for unknown names, and it matches none of the cases
                    // below, so unknown children are skipped.
                    ParseTokens nodeTag = Enum<ParseTokens>.TryParse(childNode.Name, true, ParseTokens.Padding);

                    switch (nodeTag)
                    {
                        case ParseTokens.InputVariable:
                            // If there are duplicate InputVariable or InputRange children, the
                            // last one wins.
                            inputVariableNode = childNode;
                            break;
                        case ParseTokens.InputRange:
                            inputRangeNode = childNode;
                            break;
                        case ParseTokens.Output:
                            outputs.Add(childNode);
                            break;
                    }
                }
                catch
                {
                    // artist may have taken a custom note, ignore
                }
            }

            return outputs;
        }

        /// <summary>
        /// Create a ParameterTransformOutput object from the passed in XmlNode curve data node.
        /// Each XmlNode passed into this method represents the data for one curve in a ParameterTransform. The child tags are defined in static XML type data, so as long as the same argument is being used for this method and for the save method, this will always work.
        /// </summary>
        /// <param name="parameterTransform">The ParameterTransform to add the ParameterTransformOutput to</param>
        /// <param name="outputNode">The parent curve data element node for the curve being built</param>
        /// <returns>True when the ParameterTransformOutput has been successfully built</returns>
        private static bool CreateParameterOutput(ParameterTransform parameterTransform, XmlNode outputNode)
        {
            float? parameterTransformOutputSmoothing = null;
            ParameterDestinations? parameterTransformOutputDestination = null;
            string parameterTransformOutputVariable = null;
            float parameterTransformOutputMin = 0.0f;
            // These defaults are used when OutputRange is absent. They still go through
            // DeserializeOutputRangeValue below, so for Volume a missing range becomes 0 dB to 20
            // dB.
            float parameterTransformOutputMax = 1.0f;
            List<Point> controlPoints = new List<Point>();

            foreach (XmlNode childNode in outputNode.ChildNodes)
            {
                try
                {
                    ParseTokens nodeTag = Enum<ParseTokens>.TryParse(childNode.Name, true, ParseTokens.Padding);

                    switch (nodeTag)
                    {
                        case ParseTokens.InputSmoothRate:
                            float smoothRate;
                            // Negative or unparsable rates are ignored, and the output keeps its
                            // default smoothing.
                            if (float.TryParse(childNode.InnerText, out smoothRate) && smoothRate >= 0.0f)
                            {
                                parameterTransformOutputSmoothing = Math.Min(smoothRate, SmoothRate.Max); // make sure the value from xml data doesn't exceed the smooth rate type's maximum
                            }
                            break;
                        case ParseTokens.Destination:
                            try
                            {
                                // Only the known prefix is removed. An unknown destination leaves
                                // the output's default destination in place.
                                parameterTransformOutputDestination = Enum<ParameterDestinations>.Parse(childNode.InnerText.Replace("PARAM_DESTINATION_", string.Empty));
                            }
                            catch
                            {
                                // do nothing; the serialized value doesn't match a known output destination type
                            }
                            break;
                        case ParseTokens.OutputVariable:
                            parameterTransformOutputVariable = childNode.InnerText;
                            break;
                        case ParseTokens.OutputRange:
                            GetRangeLimits(childNode, out parameterTransformOutputMin, out parameterTransformOutputMax);
                            break;
                        case ParseTokens.TransformPoints:
                            controlPoints.Add(GetTransformPoint(childNode));
                            break;
                    }
                }
                catch (Exception)
                {
                    // artist may have taken a custom note, ignore
                }
            }

            // add the curve data to the ParameterTransform (and visually to the grid)
            ICurve curve = parameterTransform.CurveEditorViewModel.AddCurve(CurveTypes.PiecewiseLinear, controlPoints);
            {
                if (curve != null)
                {
                    ParameterTransformOutput output = parameterTransform.GetOutputFor(curve);

                    if (parameterTransformOutputSmoothing.HasValue && parameterTransformOutputSmoothing.Value >= 0.0f)
                    {
                        output.InputSmoothRate.NoSmoothing = false;
                        output.InputSmoothRate.Rate = parameterTransformOutputSmoothing.Value;
                    }

                    if (parameterTransformOutputDestination.HasValue)
                    {
                        output.Destination = parameterTransformOutputDestination.Value;
                    }

                    // This is set even when the element is missing, in which case the output
                    // variable becomes null.
                    output.OutputVariable = parameterTransformOutputVariable;

                    // serialized range values need to be deserialized
                    parameterTransformOutputMin = DeserializeOutputRangeValue(parameterTransformOutputMin, output.Destination);
                    parameterTransformOutputMax = DeserializeOutputRangeValue(parameterTransformOutputMax, output.Destination);

                    output.OutputRange.SetMinAndMax(parameterTransformOutputMin, parameterTransformOutputMax);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieves the range data from a range XML node (such as OutputRange).
        /// </summary>
        /// <param name="rangeNode">The range node to be parsed</param>
        /// <param name="min">The min value from the range node</param>
        /// <param name="max">The max value from the range node</param>
        private static void GetRangeLimits(XmlNode rangeNode, out float min, out float max)
        {
            min = 0.0f;
            max = 1.0f;

            foreach (XmlNode childNode in rangeNode.ChildNodes)
            {
                try
                {
                    // This parse is case-sensitive, unlike the others, so only exact "Min" and
                    // "Max" element names are read.
                    ParseTokens nodeTag = Enum<ParseTokens>.TryParse(childNode.Name, false, ParseTokens.Padding);

                    switch (nodeTag)
                    {
                        case ParseTokens.Min:
                            float tempMin;
                            if (float.TryParse(childNode.InnerText, out tempMin))
                            {
                                min = tempMin;
                            }
                            break;
                        case ParseTokens.Max:
                            float tempMax;
                            if (float.TryParse(childNode.InnerText, out tempMax))
                            {
                                max = tempMax;
                            }
                            break;
                    }
                }
                catch
                {
                    // artist may have taken a custom note, ignore
                }
            }
        }

        /// <summary>
        /// Retrieves the X and Y data from the transform point node.
        /// </summary>
        /// <param name="transformPointNode">The transform point node to be parsed</param>
        /// <returns>Transform point data wrapped in a Point object</returns>
        private static Point GetTransformPoint(XmlNode transformPointNode)
        {
            // An X or Y that is missing or cannot be parsed defaults to 0.
            float xValue = 0.0f;
            float yValue = 0.0f;

            foreach (XmlNode childNode in transformPointNode.ChildNodes)
            {
                try
                {
                    ParseTokens nodeTag = Enum<ParseTokens>.TryParse(childNode.Name, true, ParseTokens.Padding);

                    switch (nodeTag)
                    {
                        case ParseTokens.X:
                            float tempXValue;
                            if (float.TryParse(childNode.InnerText, out tempXValue))
                            {
                                xValue = tempXValue;
                            }
                            break;
                        case ParseTokens.Y:
                            float tempYValue;
                            if (float.TryParse(childNode.InnerText, out tempYValue))
                            {
                                yValue = tempYValue;
                            }
                            break;
                    }
                }
                catch
                {
                    // artist may have taken a custom note, ignore
                }
            }

            return new Point(xValue, yValue);
        }

        #endregion
    }
}
