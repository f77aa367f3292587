/*
 * Opens a sample project through CoreProject and checks how banks, type definitions and references
 * behave once loaded. Each test owns its own CoreProject in a using block. Any extra XML file is
 * written before Open, so the load reads it. The asserts then read the global RaveInstance and
 * WaveManager state that Open fills.
 */
using System.IO;
using System.Linq;
using Rave.Instance;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Waves;
using Xunit;

namespace Tests.Core
{
    public class BankRuleTests
    {
        /// <summary>
        /// A bank is checked out and reverted through the asset manager; the objects that use a
        /// wave are listed under it (once after a check out), and one deleted leaves the list.
        /// </summary>
        [Fact]
        public void CheckOutDeleteAndRevertThroughTheAssetManager()
        {
            using (var project = new CoreProject())
            {
                project.Open();
                IObjectBank bank = project.Bank("SOUNDS", "WEAPONS");
                // The file text is kept so the test can show that Save changes the file and that
                // Revert restores it exactly.
                string original = File.ReadAllText(bank.FilePath);
                Assert.False(bank.IsCheckedOut);
                // Before the check out, exactly one object, SHOT, is listed as using the wave
                // SFX_SAMPLE\WEAPONS\SHOT.
                Assert.Equal(new[] { "SHOT" }, WaveManager.WaveRefs["SFX_SAMPLE\\WEAPONS\\SHOT"].Select(o => o.Name));

                Assert.True(bank.Checkout(false));
                Assert.True(RaveInstance.AssetManager.IsCheckedOut(bank.FilePath, true));
                Assert.Contains(bank, RaveInstance.CheckedOutBanks);
                // Single after the check out shows that the wave's list still holds SHOT once and
                // has not gained a second entry.
                Assert.Single(WaveManager.WaveRefs["SFX_SAMPLE\\WEAPONS\\SHOT"]);
                // The bank is looked up again after the check out, and the delete runs on the
                // instance this lookup returns.
                bank = project.Bank("SOUNDS", "WEAPONS");
                bank.FindObjectInstance("SHOT").Delete();
                // The key for the wave stays in WaveRefs, but its list is now empty.
                Assert.Empty(WaveManager.WaveRefs["SFX_SAMPLE\\WEAPONS\\SHOT"]);
                Assert.True(bank.Save());
                Assert.NotEqual(original, File.ReadAllText(bank.FilePath));

                Assert.True(bank.Revert());
                Assert.Equal(original, File.ReadAllText(bank.FilePath));
                Assert.False(bank.IsCheckedOut);
                // SHOT can be found again only if the reverted bank was read back from the
                // restored file.
                Assert.NotNull(project.Find("SHOT"));

                // A dirty bank that the asset manager no longer has open is checked out again on save, keeping its edits.
                Assert.True(bank.Checkout(false));
                IObjectInstance reload = bank.FindObjectInstance("RELOAD");
                // A Volume element is added straight to the object's XML node; MarkAsDirty then
                // flags the object so that Save writes it.
                reload.Node.AppendChild(reload.Node.OwnerDocument.CreateElement("Volume")).InnerText = "-300";
                reload.MarkAsDirty();
                // Reverting only the asset, with false, drops the asset manager's check out while
                // the bank object keeps its unsaved edit.
                bank.Asset.Revert(false);
                Assert.False(RaveInstance.AssetManager.IsCheckedOut(bank.FilePath, true));
                Assert.True(bank.Save());
                Assert.True(bank.IsCheckedOut);
                Assert.Contains("<Volume>-300</Volume>", File.ReadAllText(bank.FilePath));
                // The edit is both in the saved file and in the node that Find returns, so Save
                // did not reload the old file over it.
                Assert.Contains("<Volume>-300</Volume>", project.Find("RELOAD").Node.OuterXml);
            }
        }

        [Fact]
        public void TypesTakeTheFieldsOfTheTypesTheyInheritFrom()
        {
            using (var project = new CoreProject())
            {
                // A type listed before the type it inherits from still gets that type's inherited fields.
                project.Write("audio/TypeDefinitions/Order.xml", "<TypeDefinitions><TypeDefinition name='Child' inheritsFrom='Middle'><Field name='C' type='u8' /></TypeDefinition>" +
                    "<TypeDefinition name='Middle' inheritsFrom='Base'><Field name='M' type='u8' /></TypeDefinition><TypeDefinition name='Base'><Field name='B' type='u8' /></TypeDefinition></TypeDefinitions>");
                project.Open();
                // A separate TypeDefinitions is built from Order.xml alone, with null as its
                // second argument, apart from the project's loaded definitions.
                var ordered = new Rave.TypeDefinitions.TypeDefinitions(new[] { Path.Combine(project.Workspace, "audio", "TypeDefinitions", "Order.xml") }, null);
                // Fields come base first: B from Base, then M from Middle, then C from Child.
                Assert.Equal(new[] { "B", "M", "C" }, ordered.FindTypeDefinition("Child").Fields.Select(f => f.Name));
                ITypeDefinitions sounds = RaveInstance.AllTypeDefinitions["SOUNDS"];
                Assert.Equal(new[] { "Volume", "Category", "WaveRef", "PlayMode" }, sounds.FindTypeDefinition("SimpleSound").Fields.Select(f => f.Name));
                ITypeDefinition sound = sounds.FindTypeDefinition("Sound");
                // The list starts with Sound itself, followed by the types that derive from it.
                Assert.Equal(new[] { "Sound", "SimpleSound", "MultitrackSound", "WrapperSound", "SoundSet", "ParameterTransformSound", "MathOperationSound" }, sound.GetDescendantTypes().Select(t => t.Name));
                IFieldDefinition soundRef = sounds.FindTypeDefinition("WrapperSound").FindFieldDefinition("SoundRef");
                // The types SoundRef allows are Sound's descendants without Sound itself, listed
                // in name order.
                Assert.Equal(new[] { "MathOperationSound", "MultitrackSound", "ParameterTransformSound", "SimpleSound", "SoundSet", "WrapperSound" }, sounds.GetAllowedTypes(soundRef).Select(t => t.Name));
            }
        }

        [Fact]
        public void ObjectsUseTheVariablesOfTheObjectsAboveThem()
        {
            using (var project = new CoreProject())
            {
                project.Write("audio/Objects/Sounds/VARS.XML",
                    "<Objects><WrapperSound name='OUTER'><SoundRef>INNER</SoundRef><Variable>game.speed</Variable></WrapperSound>" +
                    "<WrapperSound name='INNER'><SoundRef>SHOT</SoundRef><Variable>game.rpm</Variable></WrapperSound></Objects>");
                project.Open();
                // INNER is referenced by OUTER, so its list of all variables holds its own
                // game.rpm and OUTER's game.speed in name order. Only game.rpm, the one INNER
                // names itself, is counted as writable.
                IObjectInstance inner = project.Find("INNER");

                // The variable list itself (GetVariableList) holds WPF menus, which Mono can't load.
                Assert.Equal(new[] { "game.rpm", "game.speed" }, inner.GetObjectVariables(null, VariableListType.AllVariables));
                Assert.Equal(new[] { "game.rpm" }, inner.GetObjectVariables(null, VariableListType.Writable));
            }
        }

        [Fact]
        public void InvalidReferencesStayUnresolved()
        {
            using (var project = new CoreProject())
            {
                project.Write("audio/Objects/Sounds/BROKEN.XML", "<Objects><WrapperSound name='BROKEN'><SoundRef>MISSING</SoundRef></WrapperSound></Objects>");
                project.Open();
                IObjectInstance broken = project.Find("BROKEN");
                // MISSING names no object, so the load leaves this reference with a null
                // ObjectInstance instead of failing.
                Assert.Null(broken.References.Single(r => r.Node.Name == "SoundRef").ObjectInstance);
            }
        }
    }
}
