using System.Collections.Generic;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// The parameter transforms of an object, one per input variable.
    /// </summary>
    public interface IParameterTransformEditorModel
    {
        IEnumerable<ParameterTransform> Transforms { get; }

        /// <summary>
        /// Adds an empty transform for the input unless it has one.
        /// </summary>
        /// <param name="isKnownVariable">Whether the input is one of the variables of the object's type.</param>
        void AddTransformFor(string inputVariable, bool isKnownVariable);

        ParameterTransform GetTransformFor(string inputVariable);

        void RemoveTransformFor(string inputVariable);
    }
}
