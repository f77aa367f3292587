/*
 * Shows one object at a time in a docked pane, with a tree of its fields on top and, when a
 * plug-in edits that type, the plug-in's view in a lower split panel. Clicks in the tree, the
 * plug-in and the toolbar are passed on as this pane's own events, so the host decides what to
 * open, audition or show. The pane holds either a plain object or a template proxy, never both,
 * because each EditObject overload clears the other field. RefreshView uses whichever one is set
 * to rebuild the view. ShowObjectEditor keeps at most one plug-in subscribed, and it unsubscribes
 * and clears the old one on a switch.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using rage.ToolLib;
using Rave.Controls.Forms.Docking;
using Rave.Instance;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.PropertiesEditor
{
    /// <summary>
    /// The properties pane: the fields of the selected object (or template object) in a
    /// PropertiesTree, with the object editor plug-in registered for the object's type (if any)
    /// shown below it. While AutoUpdate is off the pane keeps its object.
    /// </summary>
    [DesignerCategory("code")]
    public class PropertiesEditor : DockableWFControl
    {
        private readonly PropertiesTree.PropertiesTree m_tree;
        private readonly SplitContainer m_split;
        private readonly ToolStripLabel m_title;
        private readonly ToolStripButton m_autoUpdate;
        private IObjectInstance m_objectInstance;
        private ITemplateProxyObject m_proxyObject;
        private IRAVEObjectEditorPlugin m_editorPlugin;
        private Control m_editorHost;

        public PropertiesEditor()
        {
            Text = "Properties";
            m_tree = new PropertiesTree.PropertiesTree { Dock = DockStyle.Fill };
            // Each tree event is forwarded to this pane's event of the same meaning, so listeners
            // subscribe here rather than to the tree.
            m_tree.ObjectRefClick += o => OnObjectRefClick.Raise(o);
            m_tree.ObjectEditClick += o => OnCreateFloatingEditorClick.Raise(o);
            m_tree.TemplateRefClick += t => OnTemplateRefClick.Raise(t);
            m_tree.WaveRefClick += (bank, wave) => OnWaveRefClick.Raise(bank, wave);
            m_tree.WaveRefAudition += (bank, wave) => OnWaveRefAudition.Raise(bank, wave);
            m_tree.WaveBankRefClick += bank => OnWaveBankRefClick.Raise(bank);

            // Panel2 starts collapsed and is only opened by ShowObjectEditor when a plug-in is
            // found for the object's type.
            m_split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, Panel2Collapsed = true };
            m_split.Panel1.Controls.Add(m_tree);

            m_title = new ToolStripLabel();
            // The button starts checked and does nothing by itself. AutoUpdate exposes its state
            // to callers, who decide whether to call EditObject.
            m_autoUpdate = new ToolStripButton("Auto Update") { CheckOnClick = true, Checked = true, ToolTipText = "Show each object selected elsewhere" };
            var toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.Add(new ToolStripButton("Play", null, (sender, e) => Audition()) { ToolTipText = "Audition the object (Ctrl+Space)" });
            toolStrip.Items.Add(new ToolStripButton("Stop", null, (sender, e) => StopAudition()) { ToolTipText = "Stop auditioning (Escape)" });
            toolStrip.Items.Add(m_autoUpdate);
            // This raises with the current plain object, which is null when a template proxy or
            // nothing is shown.
            toolStrip.Items.Add(new ToolStripButton("New Window", null, (sender, e) => OnCreateFloatingEditorClick.Raise(m_objectInstance)) { ToolTipText = "Edit the object in a window of its own" });
            // The clipboard keeps its previous object when no plain object is shown, so Copy on an
            // empty pane or a template proxy does not clear it.
            toolStrip.Items.Add(new ToolStripButton("Copy", null, (sender, e) => TypeUtils.ObjectClipboard = m_objectInstance ?? TypeUtils.ObjectClipboard) { ToolTipText = "Put the object on the object clipboard" });
            toolStrip.Items.Add(new ToolStripButton("Paste", null, (sender, e) => Paste()) { ToolTipText = "Copy the fields of the object on the clipboard into this one" });
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(m_title);

            // The split is added first because WinForms docks controls in reverse order of the
            // collection. The tool strip therefore takes the top edge and the split fills the
            // rest.
            Controls.Add(m_split);
            Controls.Add(toolStrip);
            Size = new Size(350, 500);
        }

        public event Action<IObjectInstance> AuditionSound;
        public event Action<IObjectInstance> StopSoundAudition;
        public event Action<string, string> OnWaveRefClick;
        public event Action<string, string> OnWaveRefAudition;
        public event Action<string> OnWaveBankRefClick;
        public event Action<IObjectInstance> OnObjectRefClick;
        public event Action<ITemplate> OnTemplateRefClick;
        public event Action<IObjectInstance> OnCreateFloatingEditorClick;

        /// <summary>
        /// Whether the pane follows the selection elsewhere.
        /// </summary>
        public bool AutoUpdate
        {
            get { return m_autoUpdate.Checked; }
            set { m_autoUpdate.Checked = value; }
        }

        public void EditObject(IObjectInstance objectInstance)
        {
            m_proxyObject = null;
            m_objectInstance = objectInstance;
            // For example, an object "Foo" of type "Sound" is titled "Foo (Sound)".
            m_title.Text = objectInstance == null ? string.Empty : objectInstance.Name + " (" + objectInstance.TypeName + ")";
            m_tree.EditObject(objectInstance);

            IRAVEObjectEditorPlugin plugin = null;
            if (objectInstance != null && RaveInstance.PluginManager != null)
            {
                // The type name is upper-cased before the lookup. An empty pane or a missing
                // plug-in manager leaves the plug-in null.
                plugin = RaveInstance.PluginManager.GetObjectEditorPlugin(objectInstance.TypeName.ToUpper());
            }
            // This is called even with a null plug-in, so a previous plug-in is released and the
            // lower panel collapses.
            ShowObjectEditor(plugin, objectInstance);
        }

        /// <summary>
        /// Shows an object of a template.
        /// </summary>
        public void EditObject(ITemplateProxyObject proxyObject)
        {
            m_objectInstance = null;
            m_proxyObject = proxyObject;
            // For example, object "Foo" of type "Sound" in template "T" is titled "T: Foo
            // (Sound)".
            m_title.Text = proxyObject == null ? string.Empty : proxyObject.Template.Name + ": " + proxyObject.Name + " (" + proxyObject.TypeName + ")";
            m_tree.EditTemplateProxy(proxyObject);
            // Template objects never get a plug-in view, but any plug-in shown before is still
            // released.
            ShowObjectEditor(null, null);
        }

        /// <summary>
        /// Shows nothing.
        /// </summary>
        public void Reset()
        {
            // The cast selects the object overload; a bare null would be ambiguous between the two
            // EditObject overloads.
            EditObject((IObjectInstance)null);
        }

        /// <summary>
        /// Shows the object again (after its bank's state changed).
        /// </summary>
        public void RefreshView()
        {
            // The proxy is checked first, although at most one of the two fields is set at a time.
            if (m_proxyObject != null)
            {
                EditObject(m_proxyObject);
            }
            else if (m_objectInstance != null)
            {
                // A bank that was checked out or reverted holds new objects: the one of the same
                // name is shown.
                IObjectInstance current = m_objectInstance.Bank == null ? null : m_objectInstance.Bank.FindObjectInstance(m_objectInstance.Name);
                // The pane keeps the old instance when the object has no bank or the bank has no
                // object of that name.
                EditObject(current ?? m_objectInstance);
            }
        }

        /// <summary>
        /// Shows the object again (after the type definitions were reloaded).
        /// </summary>
        public void UpdateDisplay()
        {
            RefreshView();
        }

        /// <summary>
        /// The main window's keys: Ctrl+Space auditions the object, Escape stops.
        /// </summary>
        public void PropertiesEditor_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+Space does not audition.
            if (e.Key == System.Windows.Input.Key.Space && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                Audition();
                // Only the audition key is marked handled; Escape is left unhandled so other
                // handlers still see it.
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                StopAudition();
            }
        }

        private void Audition()
        {
            // Nothing is raised for a template proxy or an empty pane.
            if (m_objectInstance != null)
            {
                AuditionSound.Raise(m_objectInstance);
            }
        }

        private void Paste()
        {
            if (m_objectInstance != null)
            {
                TypeUtils.ApplyObjectClipboardToObject(m_objectInstance, string.Empty);
                // The view is rebuilt so the pasted field values show in the tree and the plug-in.
                RefreshView();
            }
        }

        private void StopAudition()
        {
            // Unlike Audition, this is raised even when no plain object is shown, with a null
            // argument.
            StopSoundAudition.Raise(m_objectInstance);
        }

        private void ShowObjectEditor(IRAVEObjectEditorPlugin plugin, IObjectInstance objectInstance)
        {
            // The old plug-in is detached and cleared only when a different plug-in, or none,
            // takes over. The same plug-in stays subscribed and just gets the new object.
            if (m_editorPlugin != null && m_editorPlugin != plugin)
            {
                m_editorPlugin.OnObjectRefClick -= OnEditorObjectRefClick;
                m_editorPlugin.EditObject(null);
            }
            m_editorPlugin = plugin;
            // The lower panel is visible exactly when a plug-in is shown.
            m_split.Panel2Collapsed = plugin == null;
            if (plugin == null)
            {
                return;
            }
            // Removing before adding keeps one subscription when the same plug-in is shown again.
            plugin.OnObjectRefClick -= OnEditorObjectRefClick;
            plugin.OnObjectRefClick += OnEditorObjectRefClick;
            plugin.EditObject(objectInstance);
            HostEditorView(plugin);
        }

        /// <summary>
        /// Puts the plug-in's WPF view in the lower half of the pane.
        /// </summary>
        private void HostEditorView(IRAVEObjectEditorPlugin plugin)
        {
            // The ElementHost is created on first use and then reused; only its child changes from
            // one plug-in to the next.
            var host = m_editorHost as ElementHost;
            if (host == null)
            {
                host = new ElementHost { Dock = DockStyle.Fill };
                m_split.Panel2.Controls.Add(host);
                m_editorHost = host;
            }
            host.Child = plugin.View;
        }

        private void OnEditorObjectRefClick(IObjectInstance objectInstance)
        {
            // Object clicks inside the plug-in reach listeners the same way as object clicks in
            // the tree.
            OnObjectRefClick.Raise(objectInstance);
        }
    }
}
