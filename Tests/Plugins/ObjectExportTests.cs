/*
 * Runs the object export plug-in on two sound-bank nodes of a temporary project, using as its
 * command a script that records its arguments to a file. The asserts check the argument line: the
 * Parameters prefix, then the bank file paths joined by the Delimiter. They also check that both
 * banks' depot files end up checked out.
 */
using System.Collections;
using System.IO;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.ObjectExport;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Tests.Panes;
using Xunit;

namespace Tests.Plugins
{
    public class ObjectExportTests
    {
        /// <summary>
        /// The object browser plug-in checks out the selected banks in one changelist
        /// and runs its command on their files.
        /// </summary>
        [Fact]
        public void ObjectExportRunsItsCommandOnTheSelectedBanks()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                string output = Path.Combine(project.Waves.Temp, "export.txt");
                // printf writes all the arguments as one line, so export.txt holds exactly the
                // argument list the plug-in passed.
                string tool = project.Tool("export", "printf %s \"$*\" > " + output);
                IObjectBank sounds = project.Waves.Core.Bank("SOUNDS", "WEAPONS"), categories = project.Waves.Core.Bank("CATEGORIES", "CATEGORIES");

                // Any dialog the export shows while this is in scope is answered with OK.
                using (Dialogs.Click("OK"))
                {
                    project.Plugin<ObjectExport>("<Name>Export</Name><Command>" + tool + "</Command><Parameters>-banks </Parameters><Delimiter> </Delimiter>")
                        .Process(new ArrayList { new SoundBankNode(sounds, new Hashtable()), new SoundBankNode(categories, new Hashtable()) });
                }

                Assert.Equal("-banks " + sounds.FilePath + " " + categories.FilePath, File.ReadAllText(output));
                Assert.True(RaveInstance.AssetManager.IsCheckedOut("//depot/audio/Objects/Sounds/WEAPONS.XML"));
                Assert.True(RaveInstance.AssetManager.IsCheckedOut("//depot/audio/Objects/Categories/CATEGORIES.XML"));
            }
        }
    }
}
