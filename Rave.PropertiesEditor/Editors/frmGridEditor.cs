/*
 * Shows many objects of one type side by side in a grid, with one row per object and one column
 * per visible leaf field, each cell being a typed editor. Init walks the type's field definitions
 * against each object's XML node twice. The first pass (GetFields, FlattenFields) collects column
 * names into m_fields, and the second (CreateFields, CreateCompositeFields) builds each row's
 * cells under the same names, so a cell always lands in its column. Column visibility, width and
 * order are then restored from a per-type layout file that Save Layout writes. Clicks are
 * forwarded into the editing control through Win32 messages, and drops route wave or sound nodes
 * into reference cells.
 */
namespace Rave.PropertiesEditor.Editors {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using Rave.Controls.Forms.Popups;
    using Rave.PropertiesEditor.CustomNodes;
    using Rave.TypeDefinitions;
    using Rave.TypeDefinitions.Infrastructure.Interfaces;
    using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
    using Rave.Types.Infrastructure.Interfaces.Objects;
    using Rave.Utils;
    using Rave.WaveBrowser.Infrastructure.Nodes;
    using Rave.ObjectBrowser.Infrastructure.Nodes;

    public class frmGridEditor : Form {

                #region Class Attributes

            #region Constructors and Destructors

        private IContainer components = null;
        /// <summary>
        /// Win32 left-button-down message id, sent by SendMouseDown to put a synthetic click into
        /// an editing control.
        /// </summary>
        private const int WM_LBUTTONDOWN = 0x0201;
        /// <summary>
        /// Maps a display group name to the column names found in it. Init clears it, GetFields
        /// fills it, and Init then turns each entry into grid columns.
        /// </summary>
        private readonly Dictionary<string, List<string>> m_fields;
        /// <summary>
        /// Type whose field definitions drive both passes; its ToString also names the layout file
        /// read by Init and written by mnuSaveLayout_Click.
        /// </summary>
        private ITypeDefinition m_baseType;
        private DataGridView m_DataGridView;
        private ContextMenuStrip mnuPop_Up;
        private ToolStripMenuItem mnuHide;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem mnuSaveLayout;

        #endregion

            #region Public Methods

        /// <summary>
        /// Used only by SendMouseDown to deliver the button-down message synchronously to a window
        /// handle.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Returns the child window that contains the point (given in the parent's client
        /// coordinates), the parent itself if no child does, or a null handle if the point is
        /// outside the parent.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr ChildWindowFromPoint(IntPtr hwndParent, int x, int y);

        #endregion

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Handlers are attached after InitializeComponent because the grid is only created there.
        /// </summary>
        public frmGridEditor() {
            InitializeComponent();

            m_fields = new Dictionary<string, List<string>>();

            m_DataGridView.DragOver += DataGridView_DragOver;
            m_DataGridView.DragDrop += DataGridView_DragDrop;
            m_DataGridView.MouseDown += DataGridView_MouseDown;
        }

        #endregion       
 
        #region Public Methods and Operators

        /// <summary>
        /// Packs two 16-bit values into a message lParam, low word first. For example, x=10 and y=5
        /// give (5&lt;&lt;16)|10 = 327690; the 0xFFFF mask keeps a negative x from spilling into
        /// the high word.
        /// </summary>
        private static int MakeLong(int loWord, int hiWord) {
            return (hiWord << 16) | (loWord & 0xFFFF);
        }

        /// <summary>
        /// When a click lands on a data cell that is not current, makes it current, starts editing
        /// and re-sends the click to the editing control, so that one click both selects the cell
        /// and acts on its editor. Header clicks (row or column index -1) are ignored here.
        /// </summary>
        private void DataGridView_MouseDown(object sender, MouseEventArgs e) {
            var hti = m_DataGridView.HitTest(e.X, e.Y);
            if(hti.RowIndex >= 0 && hti.ColumnIndex >= 0) {
                DataGridViewCell dataGridViewCell = m_DataGridView[hti.ColumnIndex, hti.RowIndex];
                if(m_DataGridView.CurrentCell != dataGridViewCell) {
                    m_DataGridView.CurrentCell = dataGridViewCell;
                    bool isEditing = m_DataGridView.BeginEdit(false);
                    if(isEditing) {
                        if(m_DataGridView.EditingControl is TextBoxBase) {
                            var textBoxBase = (TextBoxBase)m_DataGridView.EditingControl;
                            // Puts the caret at the start so a long value shows its beginning
                            // rather than its end.
                            textBoxBase.SelectionStart = 0;
                            textBoxBase.ScrollToCaret();
                        }
                        // Turns grid coordinates into the editing control's own coordinates. For
                        // example, a click at X=250 in a column starting at X=200, with the
                        // control's Left at 2, becomes X=48.
                        var newPosX = e.X - hti.ColumnX - m_DataGridView.EditingControl.Left;
                        var newPosY = e.Y - hti.RowY - m_DataGridView.EditingControl.Top;
                        var newPt = new Point(newPosX, newPosY);
                        // CategoryRefEditor controls get no simulated click; they only enter edit
                        // mode.
                        if(!(m_DataGridView.EditingControl is CategoryRefEditor)) SimulateMouseDown(m_DataGridView.EditingControl.Handle, newPt);
                    } else {
                        base.OnMouseDown(e);
                    }
                } else {
                    base.OnMouseDown(e);
                }
            }
        }
        /// <summary>
        /// Walks down the window tree until the point hits a window with no deeper child, then
        /// sends it the click. At each level the point is shifted by the difference between the
        /// child's and the parent's screen rectangles. If the point is outside the window, the null
        /// handle makes GetWindowRect fail and nothing is sent.
        /// </summary>
        private static void SimulateMouseDown(IntPtr hWnd, Point clickPoint) {
            var targetWindow = ChildWindowFromPoint(hWnd, clickPoint.X, clickPoint.Y);
            if(targetWindow == hWnd) {
                SendMouseDown(hWnd, clickPoint);
            } else {
                RECT parentWindowRect;
                if(!GetWindowRect(hWnd, out parentWindowRect)) {
                    return;
                }

                RECT targetWindowRect;
                if(!GetWindowRect(targetWindow, out targetWindowRect)) {
                    return;
                }

                // For example, with the parent at screen left 100, the child at 130 and a click at
                // X=50, the child receives X=20.
                var newClickPoint = new Point(clickPoint.X - (targetWindowRect.Left - parentWindowRect.Left), clickPoint.Y - (targetWindowRect.Top - parentWindowRect.Top));

                SimulateMouseDown(targetWindow, newClickPoint);
            }
        }

        /// <summary>
        /// Sends only a button-down with no modifier keys (wParam 0); no button-up follows.
        /// </summary>
        private static void SendMouseDown(IntPtr hWnd, Point clickPoint) {
            var lParam = MakeLong(clickPoint.X, clickPoint.Y);
            SendMessage(hWnd, WM_LBUTTONDOWN, 0, lParam);
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd,
                   out RECT lpRect);

        /// <summary>
        /// Builds the whole grid. Columns must exist before the second pass, because cells are
        /// assigned by column name. The first pass needs every object, since fields present on only
        /// some objects still need a column.
        /// </summary>
        public void Init(List<IObjectInstance> objects, ITypeDefinition baseType) {
            m_baseType = baseType;

            m_fields.Clear();

            foreach(IObjectInstance item in objects) {
                if(m_baseType != null) {
                    // GetFields for a given Type for a given Object
                    foreach(IFieldDefinition fieldDefinition in m_baseType.Fields) {
                        // Each top-level field gets a fresh processed-names list, so duplicate
                        // suffixes are counted within that field's subtree only. CreateFields uses
                        // the same pattern, which keeps the two passes' names in step.
                        GetFields(fieldDefinition, item, item.Node, "", new List<string>());
                    }
                }
            }
            // Create Columns
            foreach(KeyValuePair<string, List<string>> item in m_fields) {
                // Names are sorted within each group, and groups follow the dictionary's
                // enumeration order. Each column's name and header text are both the unique field
                // name.
                item.Value.Sort();
                foreach(var field in item.Value) {
                    m_DataGridView.Columns.Add(field, field);
                    // Default width, which a saved layout may override below.
                    m_DataGridView.Columns[field].Width = 100;
                }
            }

            // Add Rows
            foreach(var item in objects) {
                if(m_baseType != null) {
                    int rowIndex = m_DataGridView.Rows.Add();
                    m_DataGridView.Rows[rowIndex].HeaderCell.Value = item.Name;
                    m_DataGridView.Rows[rowIndex].DefaultCellStyle.BackColor = Color.LightGray;
                    // Rows start read-only and grey. CreateFields then sets each cell it places
                    // from the bank's checkout state, so cells with no matching field stay locked.
                    m_DataGridView.Rows[rowIndex].ReadOnly = true;
                    foreach(IFieldDefinition fieldDefinition in m_baseType.Fields) {
                        CreateFields(rowIndex, new FieldDefinitionInstance(fieldDefinition, null), item, item.Node, "", null, new List<string>());
                    }
                }
            }

            var fileName = new StringBuilder();
            fileName.Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            // Resolves to the local application data folder plus
            // Rave\GridLayouts\GridView_<type>.xml, the same path mnuSaveLayout_Click builds.
            fileName.Append(@"\Rave\GridLayouts\GridView_");
            fileName.Append(m_baseType.ToString());
            fileName.Append(".xml");
            var file = fileName.ToString();

            if(File.Exists(file)) {
                try {
                    var document = new XmlDocument();
                    // No resolver, so the XML loader fetches no external DTDs or entities.
                    document.XmlResolver = null;
                    document.Load(file);

                    // Each child element is named after a column. Elements for unknown columns are
                    // skipped. A missing visible or width attribute throws, which ends the loop
                    // and leaves the later columns as they are.
                    foreach(XmlNode child in document.DocumentElement.ChildNodes) {
                        var column = m_DataGridView.Columns[child.Name];
                        if(column != null) {
                            column.Visible = child.Attributes["visible"].Value == "True";
                            column.Width = int.Parse(child.Attributes["width"].Value);
                            if(child.Attributes["index"] != null) {
                                column.DisplayIndex = int.Parse(child.Attributes["index"].Value);
                            }
                        }
                    }
                } catch(Exception ex) {
                    ErrorManager.HandleError(ex, false);
                }
            }
        }

        /// <summary>
        /// Places the cell or cells for one field in one row. Hidden fields are skipped. A
        /// composite becomes a single WaveRef cell if its units are WaveRef; otherwise it recurses
        /// into its children. A leaf gets a pooled cell class chosen by Units first, then by
        /// TypeName.
        /// </summary>
        private void CreateFields(int rowIndex, FieldDefinitionInstance fieldInstance, IObjectInstance obj, XmlNode parentNode, string parentName, string fieldAlias, List<string> processedFields) {
            if(!fieldInstance.Visible) {
                return;
            }
            var compInstance = fieldInstance.AsCompositeField();
            if(compInstance != null) {
                // A WaveRef composite uses its plain prefixed name with no duplicate suffix,
                // matching the WaveRef branch of GetFields.
                if(compInstance.Units == "WaveRef") {
                    var cell = CellPool.GetCell(CellType.WAVEREF) as ctrlWaveRefCell; 
                    cell.Init(obj, parentNode, fieldInstance, fieldAlias);
                    cell.ReadOnly = false;
                    m_DataGridView[parentName + fieldInstance.Name, rowIndex] = cell;
                    processedFields.Add((parentName + fieldInstance.Name));
                } else
                    CreateCompositeFields(rowIndex, compInstance, obj, parentNode, parentName, processedFields);
            } else {
                DataGridViewCell cell;
                // Units wins over TypeName: for example, an s32 field whose units are ObjectRef
                // gets an object reference cell, not a slider.
                switch(fieldInstance.Units) {
                    case "ObjectRef": {
                        var c = CellPool.GetCell(CellType.OBJECTREF) as ctrlObjectRefCell;
                        c.Init(obj, parentNode, fieldInstance, fieldAlias, null);
                        cell = c;
                        }
                        break;
                    case "variable": {
                        var c = CellPool.GetCell(CellType.VARREF) as ctrlVariableRefCell;
                        c.Init(obj, parentNode, fieldInstance, fieldAlias, false);
                        cell = c;
                    }
                        break;
                    case "CategoryRef": {
                        var c = CellPool.GetCell(CellType.CATEGORYREF) as ctrlCategoryRefCell;
                        c.Init(obj, parentNode, fieldInstance, fieldAlias, false);
                        cell = c;
                        }
                        break;
                    case "RolloffCurveRef": {
                        var c = CellPool.GetCell(CellType.ROLLOFF) as ctrlRollOffCurveCell;
                        c.Init(obj, parentNode, fieldInstance, fieldAlias, false);
                        cell = c;
                        }
                        break;
                    case "BankRef":
                        var c3 = CellPool.GetCell(CellType.BANKREF) as ctrlWaveRefCell;
                        c3.Init(obj, parentNode, fieldInstance, fieldAlias);
                        c3.ReadOnly = false;
                        cell = c3;
                        break;
                    default:
                        // Integer types get sliders, floats get numeric cells, bit and tristate
                        // get checkboxes, and any other type name falls back to a text cell.
                        switch(fieldInstance.TypeName) {
                            case "bit":
                            case "tristate":
                                {
                                var c = CellPool.GetCell(CellType.CHECKBOX) as ctrlCheckBoxCell;
                                c.Init(obj, parentNode, fieldInstance, fieldAlias);
                                cell = c;
                                }
                                break;
                            case "s8":
                            case "s16":
                            case "s32":
                            case "u8":
                            case "u16":
                            case "u32": {
                                var c = CellPool.GetCell(CellType.SLIDER) as ctrlSliderCell;
                                c.Init(obj, parentNode, fieldInstance, fieldAlias, false);
                                cell = c;
                            }
                                break;
                            case "enum": {
                                var c = CellPool.GetCell(CellType.ENUM) as ctrlEnumCell;
                                c.Init(obj, parentNode, fieldInstance, fieldAlias, false);
                                cell = c;
                            }
                                break;
                            case "f16":
                            case "f32": {
                                var c = CellPool.GetCell(CellType.NUMERIC) as ctrlNumericCell;
                                c.Init(obj, parentNode, fieldInstance, fieldAlias, false);
                                cell = c;
                            }
                                break;
                            default: {
                                var c = CellPool.GetCell(CellType.TEXT) as ctrlTextCell;
                                c.Init(obj, parentNode, fieldInstance, fieldAlias);
                                cell = c;
                            }
                                break;
                        }
                        break;
                } 
      
                // make sure it has a unique name
                var uniqueName = parentName + fieldInstance.Name;
                // Must produce the same names as GetFields. For example, with prefix Env_ and two
                // Gain fields, the first is Env_Gain and the second Env_2_Gain, then Env_3_Gain
                // and so on.
                if(processedFields.Contains(uniqueName)) {
                    var i = 2;
                    uniqueName = parentName + i + "_" + fieldInstance.Name;
                    while(processedFields.Contains(uniqueName)) {
                        uniqueName = parentName + (++i) + "_" + fieldInstance.Name;
                    }
                    processedFields.Add(uniqueName);
                } else {
                    processedFields.Add(uniqueName);
                }

                // Throws if no column of this name was created in the first pass.
                m_DataGridView[uniqueName, rowIndex] = cell;
                // Cells are editable only while the object's bank is checked out: white when
                // editable, grey when locked.
                cell.ReadOnly = !obj.Bank.IsCheckedOut;
                cell.Style.BackColor = obj.Bank.IsCheckedOut ? Color.White : Color.LightGray;                
            }
        }

        /// <summary>
        /// Recurses into each XML child whose name equals the composite's name, prefixing the names
        /// below it with the composite name and an underscore. Repeated children yield duplicate
        /// names, which CreateFields suffixes. With no matching child, nothing is placed.
        /// </summary>
        private void CreateCompositeFields(int rowIndex, ICompositeFieldDefinitionInstance compFieldInstance, IObjectInstance obj,
            XmlNode parentNode,
            string parentName,
            List<string> processedFields) {
            //find the child node in the obj
            foreach(XmlNode child in parentNode.ChildNodes) {
                if(child.Name == compFieldInstance.Name) {
                    foreach(var fieldDefinition in compFieldInstance.Fields) {
                        CreateFields(rowIndex, new FieldDefinitionInstance(fieldDefinition, null),
                            obj,
                            child,
                            parentName + compFieldInstance.Name + "_", null, processedFields);
                    }
                }
            }
        }

        /// <summary>
        /// First-pass twin of CreateFields: records column names under the field's display group,
        /// defaulting to "Default". It uses the same prefixing and suffixing rules so that the
        /// names match the cells created later.
        /// </summary>
        private void GetFields(IFieldDefinition field, IObjectInstance obj, XmlNode parentNode, string parentName, List<string> processedNames) {
            if(!field.Visible) {
                return;
            }
            var f = field as ICompositeFieldDefinition;
            if(f != null) {
                if(f.Units == "WaveRef") {
                    var groupName = f.DisplayGroup;
                    if(groupName == null) {
                        groupName = "Default";
                    }
                    if(!m_fields.ContainsKey(groupName)) {
                        m_fields.Add(groupName, new List<string>());
                    }
                    string uniqueName = parentName + field.Name;
                    // A WaveRef name is recorded once per group, and added to the processed list
                    // only the first time.
                    if(!m_fields[groupName].Contains(uniqueName)) {
                        m_fields[groupName].Add(uniqueName);
                        processedNames.Add(uniqueName);
                    }
                } else
                    FlattenFields(f, obj, parentNode, parentName, processedNames);
            } else {
                var groupName = field.DisplayGroup;
                if(groupName == null) {
                    groupName = "Default";
                }
                if(!m_fields.ContainsKey(groupName)) {
                    m_fields.Add(groupName, new List<string>());
                }
                string uniqueName = parentName + field.Name;
                // Same numbering as CreateFields, starting at 2 for the second occurrence under
                // one prefix.
                if(processedNames.Contains(uniqueName)) {
                    var i = 2;
                    uniqueName = parentName + i + "_" + field.Name;
                    while(processedNames.Contains(uniqueName)) {
                        uniqueName = parentName + (++i) + "_" + field.Name;
                    }
                    processedNames.Add(uniqueName);
                } else {
                    processedNames.Add(uniqueName);
                }
                // Every object produces the same names, so this check keeps each column to one
                // entry in its group.
                if(!m_fields[groupName].Contains(uniqueName)) {
                    m_fields[groupName].Add(uniqueName);
                }
            }
        }
        /// <summary>
        /// Recurses into each XML child that matches the composite's name, as CreateCompositeFields
        /// does, so both passes see the same children.
        /// </summary>
        private void FlattenFields(ICompositeFieldDefinition compField, IObjectInstance obj, XmlNode parentNode, string parentName, List<string> processedNames) {
            //find the child node in the obj
            foreach(XmlNode child in parentNode.ChildNodes) {
                if(child.Name == compField.Name) {
                    foreach(var fieldDefinition in compField.Fields) {
                        GetFields(fieldDefinition, obj, child, parentName + compField.Name + "_", processedNames);
                    }
                }
            }
        }
            
                #endregion

               #region Methods

        /// <summary>
        /// Accepts any dragged data. Whether a drop actually does anything is decided in
        /// DataGridView_DragDrop.
        /// </summary>
        private static void DataGridView_DragOver(object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.Move | DragDropEffects.Link;
        }

        /// <summary>
        /// Converts the screen drop point to grid coordinates, finds the cell under it and hands
        /// the first dragged node to it. Waves go to wave or object reference cells and sounds go
        /// to object reference cells; any other pairing is ignored.
        /// </summary>
        private void DataGridView_DragDrop(object sender, DragEventArgs e) {
            Point clientPoint = m_DataGridView.PointToClient(new Point(e.X, e.Y));
            var hitTestInfo = m_DataGridView.HitTest(clientPoint.X, clientPoint.Y);
            DataGridViewCell dgvCell = hitTestInfo.ColumnIndex >= 0 && hitTestInfo.RowIndex >= 0 ? m_DataGridView[hitTestInfo.ColumnIndex, hitTestInfo.RowIndex] : null;
            if(dgvCell != null) {
                if(e.Data.GetDataPresent(typeof(WaveNode[])) && dgvCell is ctrlWaveRefCell) {
                    WaveNode wave = ((WaveNode[]) e.Data.GetData(typeof(WaveNode[])))[0];
                    var waveCell = dgvCell as ctrlWaveRefCell;
                    waveCell.Drop(wave);
                } else if(e.Data.GetDataPresent(typeof(SoundNode[])) && dgvCell is ctrlObjectRefCell) {
                    SoundNode obj = ((SoundNode[]) e.Data.GetData(typeof(SoundNode[])))[0];
                    var objCell = dgvCell as ctrlObjectRefCell;
                    objCell.Drop(obj);
                } else if(e.Data.GetDataPresent(typeof(WaveNode[])) && dgvCell is ctrlObjectRefCell) {
                    WaveNode obj = ((WaveNode[]) e.Data.GetData(typeof(WaveNode[])))[0];
                    var objCell = dgvCell as ctrlObjectRefCell;
                    objCell.Drop(obj);
                }
            }
        }

        /// <summary>
        /// Matches the Win32 RECT layout that GetWindowRect fills, in screen coordinates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// A right click on any column header opens the column chooser as a modal dialog over the
        /// grid's columns, and disposes of it once it closes.
        /// </summary>
        private void ColumnHeader_Click(object sender, DataGridViewCellMouseEventArgs e) {
            if(e.Button == MouseButtons.Right && m_DataGridView.Columns.Count > 0) {
                var frm = new frmColumnChooser(m_DataGridView.Columns);
                frm.ShowDialog();
                frm.Dispose();
            }
        }

        /// <summary>
        /// Writes one element per column, named by its header text, with visibility, width and
        /// display order. bool.ToString gives "True" or "False", which Init compares against
        /// "True".
        /// </summary>
        private void mnuSaveLayout_Click(object sender, EventArgs e) {
            var document = new XmlDocument();
            document.AppendChild(document.CreateElement("Layout"));
            foreach(DataGridViewColumn column in m_DataGridView.Columns) {
                var columnElement = document.CreateElement(column.HeaderText);
                columnElement.SetAttribute("visible", column.Visible.ToString());
                columnElement.SetAttribute("width", column.Width.ToString());
                columnElement.SetAttribute("index", column.DisplayIndex.ToString());
                document.DocumentElement.AppendChild(columnElement);
            }

            var directory = new StringBuilder();
            directory.Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            directory.Append(@"\Rave\GridLayouts");

            var path = directory.ToString();
            // Creates the layout folder on first save so that the writer can open the file.
            if(!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            directory.Append(@"\");
            directory.Append("GridView_");
            directory.Append(m_baseType.ToString());
            directory.Append(".xml");

            var file = directory.ToString();
            // The writer is opened outside the try, so a failure to open the file is not passed to
            // ErrorManager; Close in the finally block releases the file after a write error.
            var writer = new XmlTextWriter(file, null);
            try {
                writer.Formatting = Formatting.Indented;
                document.WriteContentTo(writer);
            } catch(Exception ex) {
                ErrorManager.HandleError(ex, false);
            } finally {
                writer.Close();
            }
        }
           #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// EditOnEnter starts editing as soon as a cell is entered, and AllowUserToOrderColumns
        /// lets users drag columns, which changes the DisplayIndex that is saved. The form is
        /// TopMost, so it stays above other windows.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            var defaultCellStyle = new DataGridViewCellStyle();
            var rowsDefaultCellStyle = new DataGridViewCellStyle();
            this.m_DataGridView = new DataGridView();
            this.mnuPop_Up = new ContextMenuStrip(this.components);
            this.mnuHide = new ToolStripMenuItem();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.mnuSaveLayout = new ToolStripMenuItem();
            ((ISupportInitialize)(this.m_DataGridView)).BeginInit();
            this.mnuPop_Up.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_DataGridView
            // 
            this.m_DataGridView.AllowDrop = true;
            this.m_DataGridView.AllowUserToAddRows = false;
            this.m_DataGridView.AllowUserToDeleteRows = false;
            this.m_DataGridView.AllowUserToOrderColumns = true;
            this.m_DataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_DataGridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.m_DataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = Color.LightGray;
            defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            defaultCellStyle.ForeColor = SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.m_DataGridView.DefaultCellStyle = defaultCellStyle;
            this.m_DataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            this.m_DataGridView.Location = new Point(0, 24);
            this.m_DataGridView.Name = "m_DataGridView";
            this.m_DataGridView.RowHeadersWidth = 150;
            rowsDefaultCellStyle.BackColor = Color.FromArgb(224, 224, 224);
            this.m_DataGridView.RowsDefaultCellStyle = rowsDefaultCellStyle;
            this.m_DataGridView.RowTemplate.Height = 25;
            this.m_DataGridView.Size = new Size(962, 380);
            this.m_DataGridView.TabIndex = 0;
            this.m_DataGridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.ColumnHeader_Click);
            // 
            // mnuPop_Up
            // 
            this.mnuPop_Up.Items.AddRange(new ToolStripItem[] {
            this.mnuHide});
            this.mnuPop_Up.Name = "mnuPop_Up";
            this.mnuPop_Up.Size = new Size(145, 26);
            // 
            // mnuHide
            // 
            this.mnuHide.Name = "mnuHide";
            this.mnuHide.Size = new Size(144, 22);
            this.mnuHide.Text = "Hide Column";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(962, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuSaveLayout});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // mnuSaveLayout
            // 
            this.mnuSaveLayout.Name = "mnuSaveLayout";
            this.mnuSaveLayout.Size = new Size(145, 22);
            this.mnuSaveLayout.Text = "Save Layout";
            this.mnuSaveLayout.Click += new EventHandler(this.mnuSaveLayout_Click);
            // 
            // frmGridEditor
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new Size(962, 404);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.m_DataGridView);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmGridEditor";
            this.Text = "Multi-object Editor";
            this.TopMost = true;
            ((ISupportInitialize)(this.m_DataGridView)).EndInit();
            this.mnuPop_Up.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
