/*
 * Loads a core project with one extra sound bank, then checks reference resolution, template
 * lookup, and a cycle of editing, validating and saving that bank. Objects are found through
 * project helpers, and the edits run on the bank object returned after checkout. Afterwards both
 * the saved file and the shared lookup table are checked.
 */
using System.IO;
using System.Linq;
using Rave.Instance;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Xunit;

namespace Tests.Core
{
    public class BankJobTests
    {
        /// <summary>
        /// Banks load through XmlBankManager with their references, template instances
        /// find their template, objects are created, renamed and deleted in a checked-out bank,
        /// which validates and saves.
        /// </summary>
        [Fact]
        public void LoadEditValidateAndSaveBanks()
        {
            using (var project = new CoreProject())
            {
                // PISTOL fills the GUN template's Fire field with RELOAD; RIFLE refers to
                // SHOT_AND_RELOAD and so becomes one of its referencers.
                project.Write("audio/Objects/Sounds/GUNS.XML",
                    "<Objects><TemplateInstance name='PISTOL' template='GUN'><Fire>RELOAD</Fire></TemplateInstance>" +
                    "<WrapperSound name='RIFLE'><SoundRef>SHOT_AND_RELOAD</SoundRef></WrapperSound></Objects>");
                project.Open();

                IObjectInstance multitrack = project.Find("SHOT_AND_RELOAD");
                // References keep the order in which they are declared.
                Assert.Equal(new[] { "SHOT", "RELOAD" }, multitrack.References.Select(r => r.ObjectInstance.Name));
                Assert.Contains(multitrack, project.Find("SHOT").Referencers);
                Assert.Equal("SFX", project.Find("SHOT").References.Single().ObjectInstance.Name);

                var pistol = (ITemplateInstance)project.Find("PISTOL");
                Assert.Equal("GUN", pistol.Template.Name);
                Assert.Contains(pistol, pistol.Template.Referencers);
                // The template instance's single reference is the very RELOAD object found by
                // name.
                Assert.Same(project.Find("RELOAD"), pistol.References.Single().ObjectInstance);

                IObjectBank bank = project.Bank("SOUNDS", "GUNS");
                Assert.True(bank.Checkout(false));
                // The bank is fetched again after checkout, and this later object is the one that
                // is edited and saved.
                bank = project.Bank("SOUNDS", "GUNS");
                var lookup = RaveInstance.ObjectLookupTables[new ObjectLookupId("SOUNDS", "BASE")];
                IObjectInstance created = TypeUtils.GenerateNewObjectInstance(bank, "NEW_SOUND", null, lookup, bank.TypeDefinitions.FindTypeDefinition("SimpleSound"));
                created.Rename("RENAMED_SOUND");
                project.Find("RIFLE").Delete();

                Assert.True(bank.Validate());
                Assert.True(bank.Save());
                string saved = File.ReadAllText(bank.FilePath);
                Assert.Contains("<SimpleSound name=\"RENAMED_SOUND\">", saved);
                // The new SimpleSound is saved with a PlayMode of PLAY_ONCE, although none was set
                // here.
                Assert.Contains("<PlayMode>PLAY_ONCE</PlayMode>", saved);
                Assert.DoesNotContain("RIFLE", saved);
                // The rename replaces the old key in the lookup, and the delete removes RIFLE.
                Assert.True(lookup.ContainsKey("RENAMED_SOUND") && !lookup.ContainsKey("NEW_SOUND") && !lookup.ContainsKey("RIFLE"));
            }
        }
    }
}
