using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using rage;
using Rave.Instance;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.ObjectBanks;
using Tests.Panes;
using Xunit;

namespace Tests.Core
{
    public class SaveDialogTests
    {
        /// <summary>
        /// Leaving the editor with a checked-out bank: the save dialog checks it in with a
        /// comment, which submits it to the depot and leaves it read-only.
        /// </summary>
        [Fact]
        public void PromptOnExitChecksInTheTickedBanks()
        {
            using (var project = new CoreProject())
            {
                project.Open();
                // The in-memory compile logs to the WPF activity log, which Mono can't load: the
                // dialog is given no compilers, so it only validates.
                RaveInstance.TempCompiler = new NoCompilers();
                IObjectBank bank = project.Bank("SOUNDS", "WEAPONS");
                Assert.True(bank.Checkout(false));
                bank = project.Bank("SOUNDS", "WEAPONS");
                bank.FindObjectInstance("SHOT").Delete();

                using (new Dialogs(dialog =>
                {
                    dialog.Controls.OfType<DataGridView>().Single().Rows[0].Cells[3].Value = true;
                    dialog.Controls.OfType<TextBox>().Single().Text = "Remove the shot";
                    return Dialogs.Click(dialog, "OK");
                }))
                {
                    Assert.True(XmlBankManager.PromptOnExit(RaveInstance.AllBankManagers));
                }

                Assert.DoesNotContain("SHOT\"", File.ReadAllText(Path.Combine(project.Depot, "audio", "Objects", "Sounds", "WEAPONS.XML")));
                Assert.False(project.Bank("SOUNDS", "WEAPONS").IsCheckedOut);
                Assert.Empty(RaveInstance.CheckedOutBanks);
            }
        }

        internal class NoCompilers : IXmlBankMetaDataCompiler
        {
            public IDictionary<string, IMetadataManager> MetadataManagers
            {
                get { return new Dictionary<string, IMetadataManager>(); }
            }

            public audProjectSettings ProjectSettings
            {
                get { return null; }
            }
        }
    }
}
