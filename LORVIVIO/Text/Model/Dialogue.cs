using System;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A dialogue file: its conversations, the configurations they use, and the undo engine of
    /// everything under it.
    /// </summary>
    public class Dialogue : ModelBase
    {
        private readonly UndoEngine _undoEngine = new UndoEngine();

        public Dialogue(String baseURI, DialogueConfigurations configurations)
        {
            BaseURI = baseURI;
            Configurations = configurations;
            Conversations = new ModelCollection<Conversation>();
        }

        public String BaseURI { get; private set; }

        public DialogueConfigurations Configurations { get; private set; }

        public ModelCollection<Conversation> Conversations { get; private set; }

        public override UndoEngine UndoEngine
        {
            get { return _undoEngine; }
        }
    }

    /// <summary>
    /// A conversation of a dialogue, named by its root, holding its lines in order.
    /// </summary>
    public class Conversation : ModelBase
    {
        public Conversation(Dialogue dialogue, String root)
            : base(dialogue)
        {
            Root = root;
            Lines = new ModelCollection<ILine>();
        }

        public Dialogue Dialogue
        {
            get { return Parent as Dialogue; }
        }

        public String Root { get; private set; }

        public ModelCollection<ILine> Lines { get; private set; }
    }
}
