/*
 * Settings for what one curve drives: destination, output variable, input smoothing and output
 * range. The two setters and the Changed events of the smoothing and range objects all feed one
 * Changed event, which ParameterTransform listens to. The setters also raise PropertyChanged for
 * binding. Both setters raise even when the value does not change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using rage.ToolLib;
using Rave.ParameterTransformEditor.CurveEditor.Curves;
using WPFToolLib.Extensions;
using ParameterDestinations = Rave.CurveEditor2.ParameterDestinations;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// What one curve of a parameter transform drives: a destination (or, for Variable, an output
    /// variable) over OutputRange, smoothed by InputSmoothRate.
    /// </summary>
    public class ParameterTransformOutput : INotifyPropertyChanged
    {
        private ParameterDestinations m_destination;
        private string m_outputVariable;

        public ParameterTransformOutput(ICurveEvaluator curveEvaluator, IEnumerable<string> outputVariables)
        {
            CurveEvaluator = curveEvaluator;
            OutputVariables = outputVariables;
            InputSmoothRate = new SmoothRate();
            InputSmoothRate.Changed += OnChanged;
            // Starts at 0..1, like ParameterTransform's input range.
            OutputRange = new Range(0, 1);
            OutputRange.Changed += OnChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action Changed;

        public static IEnumerable<ParameterDestinations> Destinations
        {
            // Recomputed on every get, listing every value of ParameterDestinations.
            get { return Enum.GetValues(typeof(ParameterDestinations)).Cast<ParameterDestinations>(); }
        }

        public ICurveEvaluator CurveEvaluator { get; private set; }

        /// <summary>
        /// The variables the object may write.
        /// </summary>
        public IEnumerable<string> OutputVariables { get; private set; }

        public SmoothRate InputSmoothRate { get; private set; }

        public Range OutputRange { get; private set; }

        public ParameterDestinations Destination
        {
            get { return m_destination; }
            set
            {
                // A new output starts with the enum's zero value until this is set.
                m_destination = value;
                PropertyChanged.Raise(this, "Destination");
                OnChanged();
            }
        }

        public string OutputVariable
        {
            get { return m_outputVariable; }
            set
            {
                m_outputVariable = value;
                PropertyChanged.Raise(this, "OutputVariable");
                OnChanged();
            }
        }

        private void OnChanged()
        {
            Changed.Raise();
        }
    }
}
