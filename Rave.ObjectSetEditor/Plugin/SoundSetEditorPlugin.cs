/*
 * Edits SoundSet objects with the generic object set editor, bound to SoundSetEntryModel. The base
 * constructor receives the display name and the object type. One view model, with its model, is
 * built at construction and lives as long as the plugin. EditObject hands every selected object to
 * that view model.
 */
using System.Windows;
using Rave.ObjectSetEditor.Models;
using Rave.ObjectSetEditor.View;
using Rave.ObjectSetEditor.ViewModel;
using Rave.Plugins;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ObjectSetEditor
{
    /// <summary>
    /// Opens the object set editor on SoundSet objects (their named sounds).
    /// </summary>
    public class SoundSetEditorPlugin : ObjectEditorPlugin
    {
        private readonly ObjectSetEditorViewModel<SoundSetEntryModel> m_viewModel;
        private ObjectSetEditorView m_view;

        public SoundSetEditorPlugin()
            : base("Sound Set Editor", "SoundSet")
        {
            m_viewModel = new ObjectSetEditorViewModel<SoundSetEntryModel>(new ObjectSetModel<SoundSetEntryModel>());
            // SetType is read from a throwaway entry, the same way ObjectSetModel derives its
            // entry type.
            m_viewModel.SetType = new SoundSetEntryModel().Type;
            m_viewModel.OnObjectRefClick += ObjectRefClicked;
        }

        public override UIElement View
        {
            // The view is built on first access and then reused, always bound to the same view
            // model.
            get { return m_view ?? (m_view = new ObjectSetEditorView { DataContext = m_viewModel }); }
        }

        public override void EditObject(IObjectInstance objectInstance)
        {
            m_viewModel.EditObject(objectInstance);
        }
    }
}
