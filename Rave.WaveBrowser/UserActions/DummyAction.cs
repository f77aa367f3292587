/*
 * A no-op action: every step succeeds without changing anything, the summary and asset path are
 * empty, and its Node property hides the base one and returns null.
 */
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
	public class DummyAction : UserAction
	{
		public EditorTreeNode Node
		{
			get { return null; }
		}

		protected override bool doCommit()
		{
			return true;
		}

		protected override bool doUndo()
		{
			return true;
		}

		protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
		{
			return true;
		}

		protected override bool doAction()
		{
			return true;
		}

		public override string GetSummary()
		{
			return string.Empty;
		}

		public override string GetAssetPath()
		{
			return string.Empty;
		}
	}
}
