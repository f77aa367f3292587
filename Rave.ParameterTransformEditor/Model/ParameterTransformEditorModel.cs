/*
 * Owns one object's transforms, at most one per input variable, and relays each transform's
 * Changed as its own. A new transform takes its curve and point limits and output variables from
 * the serializer as they stand at the moment it is added. Removing a transform unhooks it and
 * disposes its curve editor view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using rage.ToolLib;
using Rave.ParameterTransformEditor.Serialization;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// The parameter transforms of an object, made with the limits and variables the serializer read
    /// from the object's type.
    /// </summary>
    public class ParameterTransformEditorModel : IParameterTransformEditorModel
    {
        private readonly IParameterTransformSerializer m_serializer;
        private readonly ObservableCollection<ParameterTransform> m_transforms = new ObservableCollection<ParameterTransform>();

        public ParameterTransformEditorModel(IParameterTransformSerializer serializer)
        {
            m_serializer = serializer;
        }

        /// <summary>
        /// Raised when a transform was added or removed, or one changed.
        /// </summary>
        public event Action Changed;

        public IEnumerable<ParameterTransform> Transforms
        {
            get { return m_transforms; }
        }

        public void AddTransformFor(string inputVariable, bool isKnownVariable)
        {
            // Adding an input that already has a transform does nothing and raises nothing.
            if (GetTransformFor(inputVariable) == null)
            {
                // The labels are copied into an array when the transform is added; with no
                // writeable variables the list is empty.
                var outputVariables = m_serializer.WriteableVariables == null ? new string[0] : m_serializer.WriteableVariables.FlatListLabels.ToArray();
                var transform = new ParameterTransform(inputVariable, isKnownVariable, m_serializer.MaxCurves, m_serializer.MaxControlPoints, outputVariables);
                transform.Changed += OnChanged;
                m_transforms.Add(transform);
                OnChanged();
            }
        }

        public ParameterTransform GetTransformFor(string inputVariable)
        {
            // Exact, case-sensitive match; null when no transform reads that input.
            return m_transforms.FirstOrDefault(transform => transform.InputVariable == inputVariable);
        }

        public void RemoveTransformFor(string inputVariable)
        {
            var transform = GetTransformFor(inputVariable);
            if (transform != null)
            {
                // Unhooked and disposed before removal, so the dropped transform no longer raises
                // Changed here.
                transform.Changed -= OnChanged;
                transform.CurveEditorViewModel.Dispose();
                m_transforms.Remove(transform);
                OnChanged();
            }
        }

        private void OnChanged()
        {
            Changed.Raise();
        }
    }
}
