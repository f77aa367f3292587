/*
 * Ties one input variable to a curve editor and keeps one ParameterTransformOutput per curve. The
 * constructor builds an x axis labelled with the input and a y axis labelled "Output" with the
 * same length, scale and mark spacing, then hooks the curve editor model's add, remove and edit
 * events. Adding a curve creates and attaches an output, removing one detaches it, and input range
 * changes are copied onto the x axis. Each of these, plus any change of an output, surfaces
 * through Changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using rage.ToolLib;
using Rave.ParameterTransformEditor.CurveEditor;
using Rave.ParameterTransformEditor.CurveEditor.Axes;
using Rave.ParameterTransformEditor.CurveEditor.Curves;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// The curves that map one input variable (over InputRange) to outputs; each curve of the curve
    /// editor has its output. Curve points run from 0 to 1 on both axes.
    /// </summary>
    public class ParameterTransform
    {
        private const double AXIS_LENGTH = 1;
        private const double AXIS_SCALE = 300;
        private const double AXIS_MARK_FREQUENCY = 0.1;

        private readonly IEnumerable<string> m_outputVariables;
        private readonly IAxisModel m_xAxis;

        public ParameterTransform(string inputVariable, bool isKnownVariable, int? maxCurves, int? maxControlPoints, IEnumerable<string> outputVariables)
        {
            InputVariable = inputVariable;
            IsKnownVariable = isKnownVariable;
            m_outputVariables = outputVariables;
            Outputs = new ObservableCollection<ParameterTransformOutput>();
            // Starts at 0..1, matching AxisModel's default Min and Max, so the range and the x
            // axis agree before any change.
            InputRange = new Range(0, 1);
            InputRange.Changed += OnInputRangeChanged;

            m_xAxis = new AxisModel(AXIS_LENGTH, AXIS_SCALE, AXIS_MARK_FREQUENCY, inputVariable);
            var model = new CurveEditorModel(m_xAxis, new AxisModel(AXIS_LENGTH, AXIS_SCALE, AXIS_MARK_FREQUENCY, "Output"), maxCurves, maxControlPoints);
            model.CurveAdded += OnCurveAdded;
            model.CurveRemoved += OnCurveRemoved;
            model.CurveEdited += OnChanged;
            CurveEditorViewModel = new CurveEditorViewModel(model);
        }

        /// <summary>
        /// Raised when anything of the transform changed (range, curves, outputs).
        /// </summary>
        public event Action Changed;

        public string InputVariable { get; private set; }

        /// <summary>
        /// Whether the input is one of the variables the object's type knows.
        /// </summary>
        public bool IsKnownVariable { get; private set; }

        public Range InputRange { get; private set; }

        public ObservableCollection<ParameterTransformOutput> Outputs { get; private set; }

        public ICurveEditorViewModel CurveEditorViewModel { get; private set; }

        public ParameterTransformOutput GetOutputFor(ICurve curve)
        {
            // Matched by reference; null when no output belongs to the curve.
            return Outputs.FirstOrDefault(output => output.CurveEvaluator.Curve == curve);
        }

        private void OnCurveAdded(ICurveEvaluator curveEvaluator)
        {
            var output = new ParameterTransformOutput(curveEvaluator, m_outputVariables);
            output.Changed += OnChanged;
            // Stored on the evaluator so OnCurveRemoved can find the output again through
            // curveEvaluator.Output.
            curveEvaluator.Output = output;
            Outputs.Add(output);
            OnChanged();
        }

        private void OnCurveRemoved(ICurveEvaluator curveEvaluator)
        {
            // Relies on the Output attached in OnCurveAdded for this evaluator.
            Outputs.Remove(curveEvaluator.Output);
            curveEvaluator.Output.Changed -= OnChanged;
            OnChanged();
        }

        private void OnInputRangeChanged()
        {
            // Min is copied before Max, and each raises MinMaxChanged, so the axis briefly sees
            // the new Min with the old Max.
            m_xAxis.Min = InputRange.Min;
            m_xAxis.Max = InputRange.Max;
            OnChanged();
        }

        private void OnChanged()
        {
            Changed.Raise();
        }
    }
}
