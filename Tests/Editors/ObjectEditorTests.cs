/*
 * Each test loads one object from a bank that CheckedOut writes and checks out, edits it through
 * an object editor view model, then checks the result. The editors are the parameter transform,
 * math operation and object set editors. The result is read back with a fresh view model or from
 * the object's XML node. Edits reach the node straight away: the asserts read it right after the
 * change, with no save.
 */
using System.Linq;
using MathOperationEditor;
using Rave.ObjectSetEditor.Models;
using Rave.ObjectSetEditor.ViewModel;
using Rave.ParameterTransformEditor;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Tests.Core;
using Xunit;
using ParameterDestinations = Rave.CurveEditor2.ParameterDestinations;

namespace Tests.Editors
{
    /// <summary>
    /// The object editors read an object of the sample project, edit it in its checked-out bank
    /// and write it back, as the properties editor's object editor plug-ins run them.
    /// </summary>
    public class ObjectEditorTests
    {
        /// <summary>
        /// Holds one object for each editor: ENGINE, MATHS and GUN_SET. GUN_SET's entry refers to
        /// SHOT from the sample project.
        /// </summary>
        private const string Bank =
            "<Objects>" +
            "<ParameterTransformSound name='ENGINE'><ParameterTransform><InputVariable>speed</InputVariable>" +
            "<InputRange><Min>0</Min><Max>100</Max></InputRange><Output><InputSmoothRate>0.5</InputSmoothRate>" +
            "<Destination>PARAM_DESTINATION_PITCH</Destination><OutputRange><Min>0.5</Min><Max>2</Max></OutputRange>" +
            "<TransformPoints><x>0</x><y>0</y></TransformPoints><TransformPoints><x>1</x><y>1</y></TransformPoints>" +
            "</Output></ParameterTransform></ParameterTransformSound>" +
            "<MathOperationSound name='MATHS'><Operation><Operation>MATH_OPERATION_MULTIPLY</Operation>" +
            "<param1><Value>0</Value><Variable>speed</Variable></param1><param2><Value>2.5</Value><Variable /></param2>" +
            "<param3><Value>0</Value><Variable /></param3><Result>doubled</Result></Operation></MathOperationSound>" +
            "<SoundSet name='GUN_SET'><Sounds><Name>FIRE</Name><Sound>SHOT</Sound></Sounds></SoundSet>" +
            "</Objects>";

        /// <summary>
        /// Opens the sample project with the editors' bank checked out and returns one of its objects.
        /// </summary>
        private static IObjectInstance CheckedOut(CoreProject project, string name)
        {
            // EDITORS.XML must be written before Open so it loads as bank EDITORS. The check out
            // then lets the editors write into it.
            project.Write("audio/Objects/Sounds/EDITORS.XML", Bank);
            project.Open();
            Assert.True(project.Bank("SOUNDS", "EDITORS").Checkout(false));
            // The object is looked up after the check out, so the returned instance belongs to the
            // checked-out bank.
            return project.Find(name);
        }

        [Fact]
        public void ParameterTransformIsReadChangedAndWrittenBack()
        {
            using (var project = new CoreProject())
            {
                IObjectInstance sound = CheckedOut(project, "ENGINE");
                var editor = new ParameterTransformEditorViewModel();
                editor.EditObject(sound);

                // The destination is written in capitals; the stored pitch ratios 0.5..2 show as -12..12 semitones.
                ParameterTransform transform = editor.Transforms.Single();
                ParameterTransformOutput output = transform.Outputs.Single();
                Assert.Equal(100, transform.InputRange.Max);
                Assert.Equal(ParameterDestinations.Pitch, output.Destination);
                // Both values are rounded to three places, so float error in the conversion does
                // not fail the compare.
                Assert.Equal(new[] { -12f, 12f }, new[] { output.OutputRange.Min, output.OutputRange.Max }.Select(v => (float)System.Math.Round(v, 3)));
                // The stored smoothing rate is 0.5, so smoothing is on.
                Assert.False(output.InputSmoothRate.NoSmoothing);

                output.Destination = ParameterDestinations.Volume;
                output.OutputRange.SetMinAndMax(-20, 0);
                // Only the second control point moves, to Y 0.5; the first stays at 0.
                transform.CurveEditorViewModel.CurveEvaluators.Single().Curve.ControlPoints[1].Y = 0.5;
                Assert.Equal("PARAM_DESTINATION_VOLUME", sound.Node["ParameterTransform"]["Output"]["Destination"].InnerText);

                // A new view model reads the node again, so the checks below see what was written
                // and not the first model's state.
                var reloaded = new ParameterTransformEditorViewModel();
                reloaded.EditObject(sound);
                output = reloaded.Transforms.Single().Outputs.Single();
                Assert.Equal(ParameterDestinations.Volume, output.Destination);
                Assert.Equal(-20, output.OutputRange.Min, 3);
                Assert.Equal(new[] { 0, 0.5 }, output.CurveEvaluator.Curve.ControlPoints.Select(p => p.Y));
                // The smoothing rate was not edited and still reads 0.5.
                Assert.Equal(0.5f, output.InputSmoothRate.Rate);
            }
        }

        [Fact]
        public void MathOperationsAreReadChangedAndWrittenBack()
        {
            using (var project = new CoreProject())
            {
                IObjectInstance sound = CheckedOut(project, "MATHS");
                var editor = new MathOperationEditorViewModel();
                editor.EditObject(sound);

                // "param1" and "MATH_OPERATION_MULTIPLY" are read whatever their case.
                MathOp op = editor.Operations.Single();
                Assert.Equal(MathOpTypes.Multiply, op.Operation.Type);
                // Param1 shows its Variable "speed" instead of its Value 0. Param2 has an empty
                // Variable and shows its Value "2.5".
                Assert.Equal(new[] { "speed", "2.5" }, new[] { op.Param1.Value, op.Param2.Value });
                Assert.Equal("doubled", op.Result.Value);

                op.Param2.Value = "3";
                // AddOperation appends a second operation, and it is then set to Add.
                editor.AddOperation.Execute(null);
                editor.Operations[1].Operation = MathOpType.GetOp(MathOpTypes.Add);

                var reloaded = new MathOperationEditorViewModel();
                reloaded.EditObject(sound);
                // The operations are written back in list order: Multiply, then Add.
                Assert.Equal(new[] { "Multiply", "Add" }, reloaded.Operations.Select(o => o.Operation.ToString()));
                Assert.Equal(new[] { "speed", "3" }, new[] { reloaded.Operations[0].Param1.Value, reloaded.Operations[0].Param2.Value });
                Assert.Equal("doubled", reloaded.Operations[0].Result.Value);
            }
        }

        [Fact]
        public void SoundSetEntriesAreReadChangedAndWrittenBack()
        {
            using (var project = new CoreProject())
            {
                IObjectInstance soundSet = CheckedOut(project, "GUN_SET");
                // The editor starts from an empty ObjectSetModel; EditObject fills Items from
                // GUN_SET's Sounds elements.
                var editor = new ObjectSetEditorViewModel<SoundSetEntryModel>(new ObjectSetModel<SoundSetEntryModel>());
                editor.EditObject(soundSet);
                Assert.Equal("SHOT", editor.Items.Single().Object);

                editor.AddNewObject.Execute(null);
                // The name "reload it" is stored as "reload_it", with the space replaced.
                editor.Items[1].Name = "reload it";
                editor.Items[1].Object = "RELOAD";
                // Removing the original FIRE entry leaves the new entry as the only Sounds
                // element.
                editor.RemoveItem.Execute(editor.Items[0]);

                var entry = soundSet.Node["Sounds"];
                Assert.Equal(new[] { "reload_it", "RELOAD" }, new[] { entry["Name"].InnerText, entry["Sound"].InnerText });
                Assert.Single(soundSet.Node.SelectNodes("Sounds"));
            }
        }
    }
}
