/*
 * Builds and drives the properties grid for one edited object. EditObject, EditTemplateProxy and
 * the template-instance path each clear the grid first. They then walk the type definition's
 * fields recursively and add a tree node per field, with a value cell chosen from the field's
 * units or type. Optional cells fill the override, parent and expose columns, and each column is
 * shown only when the kind of object needs it. Cell events are forwarded through the grid's own
 * events, so callers can open referenced objects, templates, waves and banks. Adding or removing a
 * repeated composite occurrence changes the XML, marks the object dirty and rebuilds the grid
 * after the current event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using rage.ToolLib;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.PropertiesEditor.CustomNodes;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.PropertiesEditor.PropertiesTree.Nodes;
using Rave.PropertiesEditor.TemplateCustomNodes;
using Rave.TypeDefinitions;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks.Templates;
using Rave.Types.Objects.TypedObjects;
using Rave.UIControls.TreeGridView;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.PropertiesEditor.PropertiesTree
{
    /// <summary>
    /// The properties editor's grid: one row per field of the edited object (composite fields as
    /// nodes holding their fields, a node per occurrence when they repeat), the value in a cell of
    /// the field's kind, then an override-parent cell where the field allows it, the parent
    /// object's value (for objects below another of their type) and, for a template's objects,
    /// the name the field is exposed as. A template instance shows the fields of each of its
    /// template's objects through the template cells.
    /// </summary>
    [DesignerCategory("code")]
    public class PropertiesTree : TreeGridView
    {
        /// <summary>
        /// These indices follow the order the constructor adds the columns; the Field column is
        /// index 0.
        /// </summary>
        private const int ValueColumn = 1;
        private const int OverrideColumn = 2;
        private const int ParentColumn = 3;
        private const int ExposeColumn = 4;

        /// <summary>
        /// The template object being shown, kept so a rebuild after an occurrence change calls
        /// EditTemplateProxy again instead of EditObject.
        /// </summary>
        private ITemplateProxyObject m_templateProxy;

        public PropertiesTree()
        {
            Columns.Add(new DataGridViewTextBoxColumn { Name = "Field", HeaderText = "Field", Width = 170, ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable });
            Columns.Add(NewColumn("Value", 200));
            Columns.Add(NewColumn("Override", 60));
            Columns.Add(NewColumn("Parent", 100));
            Columns.Add(NewColumn("Expose As", 100));
            // The value column takes whatever width the fixed-width columns leave.
            Columns[ValueColumn].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // EditOnEnter opens the cell's editor as soon as the cell becomes current.
            EditMode = DataGridViewEditMode.EditOnEnter;
            AllowDrop = true;
            BackgroundColor = SystemColors.Window;
        }

        public event Action<IObjectInstance> ObjectRefClick;
        public event Action<IObjectInstance> ObjectEditClick;
        public event Action<ITemplate> TemplateRefClick;
        public event Action<string, string> WaveRefClick;
        public event Action<string, string> WaveRefAudition;
        public event Action<string> WaveBankRefClick;

        /// <summary>
        /// The object shown (for a template's object, the object made over its node).
        /// </summary>
        public IObjectInstance ObjectInstance { get; private set; }

        public void Clear()
        {
            // Ends any open edit before the rows go, so the editing cell's DetachEditingControl
            // can still write its value to the node.
            EndEdit();
            ObjectInstance = null;
            m_templateProxy = null;
            ClearNodes();
        }

        public void EditObject(IObjectInstance objectInstance)
        {
            Clear();
            // Set before the null check, so editing null leaves an empty grid and a null
            // ObjectInstance.
            ObjectInstance = objectInstance;
            if (objectInstance == null)
            {
                return;
            }

            // A template instance shows its template's objects instead of its own type
            // definition's fields.
            var templateInstance = objectInstance as ITemplateInstance;
            if (templateInstance != null)
            {
                ShowTemplateInstance(templateInstance);
                return;
            }

            ITypeDefinition typeDefinition = objectInstance.TypeDefinitions.FindTypeDefinition(objectInstance.TypeName);
            // An object whose type has no definition leaves the grid empty.
            if (typeDefinition == null)
            {
                return;
            }
            var typedObject = objectInstance as ITypedObjectInstance;
            // Only writable typed objects have PopulateMissingFields run on them before their rows
            // are built.
            if (typedObject != null && !objectInstance.IsReadOnly)
            {
                typedObject.PopulateMissingFields();
            }

            // An object below another of its type (a category below its parent category) shows
            // the parent's values beside its own.
            IObjectInstance parentObject = objectInstance.Referencers.OfType<IObjectInstance>().FirstOrDefault(o => o.TypeName == objectInstance.TypeName);
            // The first referencer with the same type name is taken as the parent; with none, the
            // parent column stays hidden.
            ShowFields(typeDefinition, objectInstance, parentObject, false);
        }

        /// <summary>
        /// Shows an object of a template, with the names its fields are exposed as.
        /// </summary>
        public void EditTemplateProxy(ITemplateProxyObject proxyObject)
        {
            Clear();
            m_templateProxy = proxyObject;
            if (proxyObject == null || proxyObject.TypeDefinition == null)
            {
                return;
            }
            // The shown object is made over the template object's node, with "BASE" as its
            // episode.
            TypedObjectInstance objectInstance = CreateProxyObject(proxyObject, "BASE");
            ObjectInstance = objectInstance;
            // No parent object is passed, and the expose column is shown.
            ShowFields(proxyObject.TypeDefinition, objectInstance, null, true);
        }

        private void ShowFields(ITypeDefinition typeDefinition, IObjectInstance objectInstance, IObjectInstance parentObject, bool expose)
        {
            foreach (IFieldDefinition field in typeDefinition.Fields)
            {
                // Top-level fields have no parent tree node and read from the object's own node;
                // the parent object's node, when there is one, feeds the parent column.
                AddField(null, new FieldDefinitionInstance(field, null), objectInstance, objectInstance.Node, parentObject == null ? null : parentObject.Node, expose);
            }
            // Judged from the top-level fields of the type only.
            Columns[OverrideColumn].Visible = typeDefinition.Fields.Any(f => f.AllowOverrideControl);
            Columns[ParentColumn].Visible = parentObject != null;
            Columns[ExposeColumn].Visible = expose;
        }

        private void AddField(TreeGridNode parentNode, IFieldDefinitionInstance field, IObjectInstance objectInstance, XmlNode parent, XmlNode parentObjectNode, bool expose)
        {
            // Hidden or ignored fields get no row, and for composites neither do their children.
            if (!field.Visible || field.Ignore)
            {
                return;
            }

            ICompositeFieldDefinitionInstance composite = field.AsCompositeField();
            // A composite with WaveRef units is shown as one wave-reference cell instead of a node
            // holding child fields.
            if (composite != null && composite.Units != "WaveRef")
            {
                List<XmlNode> elements = TypeUtils.FindChildXmlNodes(composite.Name, parent).ToList();
                TreeGridNode listNode = parentNode;
                // A repeating composite gets a list node titled with its count, e.g. "Name (3)";
                // its tag has no element, which OnCellMouseClick reads as the place to offer Add.
                if (composite.MaxOccurs > 1)
                {
                    listNode = AddNode(parentNode, composite.Name + " (" + elements.Count + ")", null, null, null, null);
                    listNode.Tag = new CompositeFieldNode(objectInstance, composite, parent, null);
                }
                // A composite that occurs at most once shows only its first element, while a
                // repeating one shows every element found. With MaxOccurs 1 and two elements, one
                // node appears; with MaxOccurs 4 and two elements, Name[0] and Name[1] appear.
                // With no element at all, nothing is added.
                for (int i = 0; i < elements.Count && (composite.MaxOccurs > 1 || i == 0); i++)
                {
                    TreeGridNode node = AddNode(listNode, composite.MaxOccurs > 1 ? composite.Name + "[" + i + "]" : composite.Name, null, null, null, null);
                    node.Tag = new CompositeFieldNode(objectInstance, composite, parent, elements[i]);
                    // The parent object's element of the same name supplies the children's parent
                    // column.
                    XmlNode parentElement = PropertyEditorUtil.FindXmlNode(composite.Name, parentObjectNode);
                    foreach (IFieldDefinition child in composite.Fields)
                    {
                        // Children read from this occurrence's element, not from the object's
                        // node.
                        AddField(node, new FieldDefinitionInstance(child, null), objectInstance, elements[i], parentElement, expose);
                    }
                }
                return;
            }

            // The value cell comes first; the override, parent and expose cells stay null unless
            // this row needs them.
            DataGridViewCell valueCell = CreateCell(field, objectInstance, parent);
            DataGridViewCell overrideCell = null;
            if (field.AllowOverrideControl)
            {
                // Cells taken from CellPool are initialised here with this row's object, node and
                // field.
                var cell = (ctrlOverrideParentCell)CellPool.GetCell(CellType.OVERRIDE);
                cell.Init(objectInstance, parent, field, null);
                overrideCell = cell;
            }
            DataGridViewCell parentCell = null;
            if (parentObjectNode != null)
            {
                // The parent value cell is given the parent object's node, not the edited one.
                var cell = (ctrlParentValueCell)CellPool.GetCell(CellType.PARENTVALUE);
                cell.Init(objectInstance, parentObjectNode, field, null);
                parentCell = cell;
            }
            DataGridViewCell exposeCell = null;
            if (expose)
            {
                var cell = (ctrlExposeCell)CellPool.GetCell(CellType.EXPOSE);
                // The expose cell works on the same node as the value cell.
                cell.Init(objectInstance, parent, field, false);
                exposeCell = cell;
            }

            TreeGridNode fieldNode = AddNode(parentNode, field.Name, valueCell, overrideCell, parentCell, exposeCell);
            fieldNode.Tag = field;
            fieldNode.Row.Cells[0].ToolTipText = field.Description;
            // The value follows the object's read-only flag. A column with no cell for this row is
            // made read-only, and the parent column is always read-only because it only shows the
            // parent's value.
            fieldNode.Row.Cells[ValueColumn].ReadOnly = objectInstance.IsReadOnly;
            fieldNode.Row.Cells[OverrideColumn].ReadOnly = objectInstance.IsReadOnly || overrideCell == null;
            fieldNode.Row.Cells[ParentColumn].ReadOnly = true;
            fieldNode.Row.Cells[ExposeColumn].ReadOnly = objectInstance.IsReadOnly || exposeCell == null;
        }

        /// <summary>
        /// The value cell of a simple field (or of a wave reference): by its units for the kinds
        /// of reference, else by its type.
        /// </summary>
        private DataGridViewCell CreateCell(IFieldDefinitionInstance field, IObjectInstance objectInstance, XmlNode parent)
        {
            // Only a WaveRef composite reaches here, because AddField handles the other
            // composites; it gets a new ctrlWaveRefCell rather than a pooled one.
            if (field.AsCompositeField() != null)
            {
                return CreateWaveRefCell(new ctrlWaveRefCell(), objectInstance, parent, field);
            }
            // Units are checked before the type name, so a field with ObjectRef units gets an
            // object reference cell whatever its type name is.
            switch (field.Units)
            {
                case "ObjectRef":
                {
                    var cell = (ctrlObjectRefCell)CellPool.GetCell(CellType.OBJECTREF);
                    cell.Init(objectInstance, parent, field, null, null);
                    // The cell's clicks are passed on through the grid's ObjectRefClick and
                    // ObjectEditClick events.
                    cell.OnObjectRefClick += o => ObjectRefClick.Raise(o);
                    cell.OnObjectEditClick += o => ObjectEditClick.Raise(o);
                    return cell;
                }
                case "variable":
                {
                    var cell = (ctrlVariableRefCell)CellPool.GetCell(CellType.VARREF);
                    cell.Init(objectInstance, parent, field, null, false);
                    return cell;
                }
                case "CategoryRef":
                {
                    var cell = (ctrlCategoryRefCell)CellPool.GetCell(CellType.CATEGORYREF);
                    cell.Init(objectInstance, parent, field, null, false);
                    return cell;
                }
                case "RolloffCurveRef":
                {
                    var cell = (ctrlRollOffCurveCell)CellPool.GetCell(CellType.ROLLOFF);
                    cell.Init(objectInstance, parent, field, null, false);
                    return cell;
                }
                case "BankRef":
                {
                    // Bank reference cells are created new rather than pooled, and go through the
                    // same wave-reference wiring.
                    var cell = new ctrlWaveBankRefCell();
                    cell.OnWaveBankRefClick += bank => WaveBankRefClick.Raise(bank);
                    return CreateWaveRefCell(cell, objectInstance, parent, field);
                }
            }
            // Integer types get a slider, f16 and f32 the numeric cell, and any other type name a
            // plain text cell.
            switch (field.TypeName)
            {
                case "bit":
                case "tristate":
                {
                    var cell = (ctrlCheckBoxCell)CellPool.GetCell(CellType.CHECKBOX);
                    cell.Init(objectInstance, parent, field, null);
                    return cell;
                }
                case "s8":
                case "s16":
                case "s32":
                case "u8":
                case "u16":
                case "u32":
                {
                    var cell = (ctrlSliderCell)CellPool.GetCell(CellType.SLIDER);
                    cell.Init(objectInstance, parent, field, null, false);
                    return cell;
                }
                case "enum":
                {
                    var cell = (ctrlEnumCell)CellPool.GetCell(CellType.ENUM);
                    cell.Init(objectInstance, parent, field, null, false);
                    return cell;
                }
                case "f16":
                case "f32":
                {
                    var cell = (ctrlNumericCell)CellPool.GetCell(CellType.NUMERIC);
                    cell.Init(objectInstance, parent, field, null, false);
                    return cell;
                }
                default:
                {
                    var cell = (ctrlTextCell)CellPool.GetCell(CellType.TEXT);
                    cell.Init(objectInstance, parent, field, null);
                    return cell;
                }
            }
        }

        private DataGridViewCell CreateWaveRefCell(ctrlWaveBaseRefCell cell, IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance field)
        {
            cell.Init(objectInstance, parent, field, null);
            // A drop onto the cell repaints the grid.
            cell.OnDrop += Invalidate;
            cell.OnWaveRefAudition += (bank, wave) => WaveRefAudition.Raise(bank, wave);
            // Only full wave-reference cells have a wave-click event; bank reference cells raise
            // WaveBankRefClick, wired in CreateCell.
            var waveRefCell = cell as ctrlWaveRefCell;
            if (waveRefCell != null)
            {
                waveRefCell.OnWaveRefClick += (bank, wave) => WaveRefClick.Raise(bank, wave);
            }
            return cell;
        }

        /// <summary>
        /// A template instance: a link to its template, then the fields of each of the template's
        /// objects, whose values the instance sets through the names the template exposes them as.
        /// </summary>
        private void ShowTemplateInstance(ITemplateInstance templateInstance)
        {
            ITemplate template = templateInstance.Template;
            if (template == null)
            {
                return;
            }
            // The link cell's Tag carries the template, so OnCellContentClick can raise
            // TemplateRefClick.
            var templateLink = new DataGridViewLinkCell { Value = template.Name, Tag = template };
            AddNode(null, "Template", templateLink, null, null, null);

            // The template cells work on typed objects: these are made over the instance's and
            // the template objects' nodes, so their changes mark the right banks dirty.
            var instanceObject = new TypedObjectInstance(templateInstance.Node, templateInstance.Bank, templateInstance.Type, templateInstance.Episode, templateInstance.ObjectLookup, templateInstance.TypeDefinitions);
            // It refers to what the instance refers to through the exposed names.
            foreach (ObjectRef reference in templateInstance.References)
            {
                // Copied one by one into the new object's own reference list.
                instanceObject.References.Add(reference);
            }
            foreach (ITemplateProxyObject proxyObject in template.ProxyObjects)
            {
                // Template objects without a type definition are skipped.
                if (proxyObject.TypeDefinition == null)
                {
                    continue;
                }
                TreeGridNode proxyNode = AddNode(null, proxyObject.Name + " (" + proxyObject.TypeName + ")", null, null, null, null);
                // Each template object is made with the instance's episode, not the "BASE" used by
                // EditTemplateProxy.
                TypedObjectInstance templateObject = CreateProxyObject(proxyObject, templateInstance.Episode);
                foreach (IFieldDefinition field in proxyObject.TypeDefinition.Fields)
                {
                    // Each field gets the instance's node for the values it sets and the template
                    // object's node for the template's own values.
                    AddTemplateField(proxyNode, template, instanceObject, templateObject, templateInstance.Node, proxyObject.Node, field);
                }
            }
            // Instance rows always offer the override column, never the parent or expose columns.
            Columns[OverrideColumn].Visible = true;
            Columns[ParentColumn].Visible = false;
            Columns[ExposeColumn].Visible = false;
        }

        private void AddTemplateField(TreeGridNode parentNode, ITemplate template, ITypedObjectInstance instanceObject, ITypedObjectInstance templateObject, XmlNode parent, XmlNode templateParent, IFieldDefinition field)
        {
            if (!field.Visible || field.Ignore)
            {
                return;
            }
            var composite = field as ICompositeFieldDefinition;
            if (composite != null)
            {
                // Wave references inside a template's objects get no row for an instance.
                if (composite.Units == "WaveRef")
                {
                    return;
                }
                // Every occurrence in the template object gets its own node with no count or
                // index; children keep the instance's node but take that occurrence's element as
                // their template parent.
                foreach (XmlNode element in TypeUtils.FindChildXmlNodes(composite.Name, templateParent))
                {
                    TreeGridNode node = AddNode(parentNode, composite.Name, null, null, null, null);
                    foreach (IFieldDefinition child in composite.Fields)
                    {
                        AddTemplateField(node, template, instanceObject, templateObject, parent, element, child);
                    }
                }
                return;
            }

            DataGridViewCell valueCell;
            // Only ObjectRef and CategoryRef units pick the cell; other units, such as variable,
            // fall through to the type name.
            switch (field.Units == "ObjectRef" || field.Units == "CategoryRef" ? field.Units : field.TypeName)
            {
                case "ObjectRef":
                {
                    // Template cells are created new for every row rather than taken from the cell
                    // pool.
                    var cell = new ctrlTemplateObjectRefCell();
                    cell.Init(template, instanceObject, templateObject, parent, templateParent, field);
                    cell.OnObjectRefClick += o => ObjectRefClick.Raise(o);
                    valueCell = cell;
                    break;
                }
                case "CategoryRef":
                {
                    var cell = new ctrlTemplateCategoryRefCell();
                    cell.Init(template, instanceObject, templateObject, parent, templateParent, field, false);
                    valueCell = cell;
                    break;
                }
                case "bit":
                case "tristate":
                {
                    var cell = new ctrlTemplateCheckBoxCell();
                    cell.Init(template, instanceObject, templateObject, parent, templateParent, field);
                    valueCell = cell;
                    break;
                }
                case "s8":
                case "s16":
                case "s32":
                case "u8":
                case "u16":
                case "u32":
                {
                    var cell = new ctrlTemplateSliderCell();
                    cell.Init(template, instanceObject, templateObject, parent, templateParent, field);
                    valueCell = cell;
                    break;
                }
                case "enum":
                {
                    var cell = new ctrlTemplateEnumCell();
                    cell.Init(template, instanceObject, templateObject, parent, templateParent, field);
                    valueCell = cell;
                    break;
                }
                case "f16":
                case "f32":
                {
                    var cell = new ctrlTemplateNumericCell();
                    cell.Init(template, instanceObject, templateObject, parent, templateParent, field, false);
                    valueCell = cell;
                    break;
                }
                default:
                {
                    var cell = new ctrlTemplateTextCell();
                    cell.Init(template, instanceObject, templateObject, parent, templateParent, field);
                    valueCell = cell;
                    break;
                }
            }
            DataGridViewCell overrideCell = null;
            if (field.AllowOverrideControl)
            {
                var cell = new ctrlTemplateOverrideParentCell();
                cell.Init(template, instanceObject, templateObject, parent, templateParent, field);
                overrideCell = cell;
            }
            // Instance rows get no parent or expose cells, matching the hidden columns.
            TreeGridNode fieldNode = AddNode(parentNode, field.Name, valueCell, overrideCell, null, null);
            fieldNode.Row.Cells[0].ToolTipText = field.Description;
            // Read-only follows the instance object, not the template object.
            fieldNode.Row.Cells[ValueColumn].ReadOnly = instanceObject.IsReadOnly;
            fieldNode.Row.Cells[OverrideColumn].ReadOnly = instanceObject.IsReadOnly || overrideCell == null;
        }

        /// <summary>
        /// An object over a template object's node, in a bank standing for the template's bank, with
        /// the template object's references.
        /// </summary>
        private static TypedObjectInstance CreateProxyObject(ITemplateProxyObject proxyObject, string episode)
        {
            // The object gets a TemplateDummyBank around the template's bank and a new, empty
            // object lookup.
            var objectInstance = new TypedObjectInstance(proxyObject.Node, new TemplateDummyBank(proxyObject.Template.TemplateBank), proxyObject.Type, episode,
                                                         new Dictionary<string, IObjectInstance>(), proxyObject.Template.TypeDefinitions);
            foreach (KeyValuePair<IObjectInstance, XmlNode> reference in proxyObject.ExternalReferences)
            {
                // Each external reference of the template object becomes an ObjectRef pairing the
                // referenced object with its XML node.
                objectInstance.References.Add(new ObjectRef(reference.Key, reference.Value));
            }
            return objectInstance;
        }

        protected override void OnCellContentClick(DataGridViewCellEventArgs e)
        {
            base.OnCellContentClick(e);
            // Header clicks have negative indices and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            // Only the template link cell carries an ITemplate tag; clicks on any other cell raise
            // nothing.
            var template = this[e.ColumnIndex, e.RowIndex].Tag as ITemplate;
            if (template != null)
            {
                TemplateRefClick.Raise(template);
            }
        }

        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseClick(e);
            // Only right clicks on the Field column of a data row can open the menu.
            if (e.Button != MouseButtons.Right || e.RowIndex < 0 || e.ColumnIndex != 0)
            {
                return;
            }
            // The row's Tag is expected to be its tree node, whose own Tag says what the row
            // stands for; only composite field rows go on.
            var compositeNode = ((TreeGridNode)Rows[e.RowIndex].Tag).Tag as CompositeFieldNode;
            // Read-only objects and composites that occur at most once get no menu.
            if (compositeNode == null || compositeNode.ObjectInstance.IsReadOnly || compositeNode.Field.MaxOccurs <= 1)
            {
                return;
            }
            var menu = new ContextMenuStrip();
            // The list node, which has no element, offers Add; an occurrence node offers Remove.
            if (compositeNode.Element == null)
            {
                menu.Items.Add("Add " + compositeNode.Field.Name, null, (sender, args) => AddOccurrence(compositeNode));
            }
            else
            {
                menu.Items.Add("Remove", null, (sender, args) => RemoveOccurrence(compositeNode));
            }
            // The menu opens at the mouse pointer.
            menu.Show(this, PointToClient(Cursor.Position));
        }

        /// <summary>
        /// Adds an occurrence of a repeating composite field (up to its MaxOccurs), with default
        /// values.
        /// </summary>
        private void AddOccurrence(CompositeFieldNode compositeNode)
        {
            // With MaxOccurs 3 and three elements already present, the method returns without
            // changing anything.
            int count = TypeUtils.FindChildXmlNodes(compositeNode.Field.Name, compositeNode.ParentElement).Count();
            if (count >= compositeNode.Field.MaxOccurs)
            {
                return;
            }
            // The new occurrence is generated from the composite's definition under the same
            // parent element.
            compositeNode.Field.CompositeFieldDef.GenerateDefaultXmlNode(compositeNode.ParentElement, true);
            compositeNode.ObjectInstance.MarkAsDirty();
            EditAgain();
        }

        private void RemoveOccurrence(CompositeFieldNode compositeNode)
        {
            // This occurrence's element is removed from its parent element, then references are
            // recomputed over the changed XML before the object is marked dirty.
            compositeNode.ParentElement.RemoveChild(compositeNode.Element);
            compositeNode.ObjectInstance.ComputeReferences();
            compositeNode.ObjectInstance.MarkAsDirty();
            EditAgain();
        }

        private void EditAgain()
        {
            // Both are read now, because the delayed rebuild goes through Clear, which resets the
            // fields.
            IObjectInstance objectInstance = ObjectInstance;
            ITemplateProxyObject templateProxy = m_templateProxy;
            if (templateProxy != null)
            {
                // BeginInvoke runs the rebuild after the menu's click handler returns, so the rows
                // are not cleared while that handler is still running.
                BeginInvoke(new Action(() => EditTemplateProxy(templateProxy)));
                return;
            }
            BeginInvoke(new Action(() => EditObject(objectInstance)));
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Every drag over the grid is accepted; OnDragDrop decides whether the drop does
            // anything.
            e.Effect = DragDropEffects.Move | DragDropEffects.Link;
        }

        /// <summary>
        /// Sounds dropped on an object reference cell are referenced; waves dropped on a wave
        /// reference cell are referenced, and on an object reference cell get a sound made for them.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            // The drop position arrives in screen coordinates and is converted before the hit
            // test.
            Point point = PointToClient(new Point(e.X, e.Y));
            HitTestInfo hit = HitTest(point.X, point.Y);
            if (hit.RowIndex < 0 || hit.ColumnIndex < 0)
            {
                return;
            }
            DataGridViewCell cell = this[hit.ColumnIndex, hit.RowIndex];
            var waves = e.Data.GetData(typeof(WaveNode[])) as WaveNode[];
            var sounds = e.Data.GetData(typeof(SoundNode[])) as SoundNode[];
            var waveRef = cell as IWaveRef;
            var objectRef = cell as IObjectRef;
            // Only the first dragged item is used. Waves on a wave cell are tried first, then
            // sounds on an object cell, then waves on an object cell; any other drop only
            // repaints.
            if (waves != null && waves.Length > 0 && waveRef != null)
            {
                waveRef.Drop(waves[0]);
            }
            else if (sounds != null && sounds.Length > 0 && objectRef != null)
            {
                objectRef.Drop(sounds[0]);
            }
            else if (waves != null && waves.Length > 0 && objectRef != null)
            {
                objectRef.Drop(waves[0]);
            }
            Invalidate();
        }

        private static DataGridViewColumn NewColumn(string name, int width)
        {
            // A text box cell is the column's template cell; AddNode is passed each row's own
            // cells.
            return new DataGridViewColumn(new DataGridViewTextBoxCell()) { Name = name, HeaderText = name, Width = width, SortMode = DataGridViewColumnSortMode.NotSortable };
        }
    }
}
