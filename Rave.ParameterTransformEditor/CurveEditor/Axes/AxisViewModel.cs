/*
 * Wraps an IAxisModel for binding. Min, Max, Label and Destination pass straight through to the
 * model, while lengths and mark spacing are given both raw and multiplied by the model's Scale.
 * The constructor subscribes to the model's length, label and min/max events and turns each into
 * PropertyChanged notifications for every property that depends on it. Dispose removes those three
 * handlers, so it should be called when the view model is dropped while the model lives on.
 */
using System.ComponentModel;
using WPFToolLib.Extensions;
using ParameterDestinations = Rave.CurveEditor2.ParameterDestinations;

namespace Rave.ParameterTransformEditor.CurveEditor.Axes
{
    public class AxisViewModel : IAxisViewModel
    {
        public AxisViewModel(IAxisModel model)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException("model");
            }
            m_model = model;
            // These subscriptions let the model keep a reference to this view model until Dispose
            // removes them.
            m_model.LengthChanged += this.OnLengthChanged;
            m_model.LabelChanged += this.OnLabelChanged;
            m_model.MinMaxChanged += this.OnMinMaxChanged;
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Event to observe property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        public double Min
        {
            get
            {
                return m_model.Min;
            }
            set
            {
                m_model.Min = value;
            }
        }

        public double Max
        {
            get
            {
                return m_model.Max;
            }
            set
            {
                m_model.Max = value;
            }
        }

        public double Length
        {
            get
            {
                // Scaled length, for example a model Length of 10 with Scale 20 gives 200.
                // ActualLength gives the unscaled 10.
                return m_model.Length * m_model.Scale;
            }
        }

        public double ActualLength
        {
            get
            {
                return m_model.Length;
            }
        }

        public double MarkFrequency
        {
            get
            {
                // The mark spacing is scaled the same way as Length, so the ticks stay in
                // proportion to the scaled axis.
                return m_model.MarkFrequency * m_model.Scale;
            }
        }

        public double ActualMarkFrequency
        {
            get
            {
                return m_model.MarkFrequency;
            }
        }


        public double DrawingLength
        {
            get
            {
                // One extra mark spacing is added on top of the scaled length, for example 200 +
                // 20 = 220. CurveEditorView subtracts the mouse Y from this value to flip the y
                // axis, and its clamping keeps points within half a mark of each end.
                return this.Length + this.MarkFrequency;
            }
        }
        public string Label
        {
            get
            {
                return m_model.Label;
            }
            set
            {
                m_model.Label = value;
            }
        }

        public ParameterDestinations? Destination
        {
            get
            {
                return m_model.Destination;
            }
            set
            {
                // Destination has no model event subscribed, so the setter raises the notification
                // itself. Changes made on the model directly are not reported for this property.
                m_model.Destination = value;
                this.PropertyChanged.Raise(this, "Destination");
            }
        }

        /// <summary>
        /// Unsubscribe from the model's events.
        /// </summary>
        public void Dispose()
        {
            m_model.LengthChanged -= OnLengthChanged;
            m_model.LabelChanged -= OnLabelChanged;
            m_model.MinMaxChanged -= OnMinMaxChanged;
        }

        #region Event Handling

        /// <summary>
        /// Call back for min/max changed.
        /// </summary>
        private void OnMinMaxChanged()
        {
            this.PropertyChanged.Raise(this, "Min");
            this.PropertyChanged.Raise(this, "Max");
        }

        /// <summary>
        /// Call back for length changed.
        /// </summary>
        private void OnLengthChanged()
        {
            // A length change invalidates every derived length, so all five names are raised, both
            // scaled and unscaled.
            this.PropertyChanged.Raise(this, "Length"); // NOTE: scaled length
            this.PropertyChanged.Raise(this, "ActualLength");
            this.PropertyChanged.Raise(this, "MarkFrequency"); // NOTE: scaled length
            this.PropertyChanged.Raise(this, "ActualMarkFrequency");
            this.PropertyChanged.Raise(this, "DrawingLength");
        }

        /// <summary>
        /// Call back for label changed.
        /// </summary>
        private void OnLabelChanged()
        {
            this.PropertyChanged.Raise(this, "Label");
        }

        #endregion Event Handling

        #region Members

        /// <summary>
        /// Set once in the constructor, where null is rejected. Every property reads through this
        /// field, so it is never cached.
        /// </summary>
        private readonly IAxisModel m_model;

        #endregion Members
    }
}
