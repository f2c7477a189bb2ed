/*
 * Cell for a value chosen from a keyed list. The stored value is an integer key, and the Combo
 * data type behind FieldType does three things: it maps keys to captions through pairs, names the
 * editor kind (combo box or radio group), and holds the SQL that lists the choices. CreateEditor
 * fills the editor from that query, or from pairs for enum field types, and preselects the stored
 * key. SaveEditorValue reads the chosen key back, and RefreshValues repopulates an open editor.
 * Painting, sorting, text search and ToString all work on the caption, while SqlString emits the
 * bare key.
 */
using System;
using LorleRen.MiriRex.MvInterface;
using static LorleRen.MiriRex.MvInterface.GS;
using System.Windows.Forms;
using System.Drawing;
using LorleRen.MiriRex.StdLib.DataTypes.Combo;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface.Database;


namespace LorleRen.MiriRex.StdLib.CellTypes
{
    public class ListCell : TextCell
    {
        /// <summary>
        /// Integer key of the selected entry; null when nothing is chosen.
        /// </summary>
        private int? value;
        MvInterface.IDataType fieldType;
        /// <summary>
        /// fieldType cast with as to the Combo data type, so it is null for any other type; its
        /// EditorType drives every editor switch below.
        /// </summary>
        LorleRen.MiriRex.StdLib.DataTypes.Combo.DataType conreteDataType;

        /// <summary>
        /// Sets neither fieldType nor conreteDataType, so members that switch on the editor type
        /// need the other constructor.
        /// </summary>
        public ListCell()
        {

        }

        public ListCell(MvInterface.IDataType fieldType)
            : base(null, fieldType)
        {
            this.fieldType = fieldType;
            conreteDataType = this.fieldType as MiriRex.StdLib.DataTypes.Combo.DataType;
        }



        /// <summary>
        /// A TextBox is the condition editor from CreateConditionEditor, so its raw text is
        /// returned. Otherwise the result is the key of the selected combo item or radio option,
        /// and int.MaxValue for any other editor type.
        /// </summary>
        public override object GetValue(Control editor)
        {
            if (editor is TextBox)
            {
                return (editor as TextBox).Text;
            }
            switch (conreteDataType.EditorType)
            {
                case EditorType.Combo:
                    return ((editor as ComboBox).SelectedItem as ComboItem).Key;
                 
                case EditorType.Option:
                    return (editor as RadioGroup).GetSelectedKey();
                default:
                    return (int.MaxValue);
            }
        }

        
        /// <summary>
        /// A missing key or any lookup error leaves the caption empty. The finally block still
        /// draws it and sets NeedTooltip when the measured caption is wider than the clip area, for
        /// example 120 pixels of text in an 80-pixel cell.
        /// </summary>
        public override void PaintValue(DrawParams dp)
        {
            foreBrush.Color = dp.Color;
            string caption = "";
            try
            {
                if (this.value.HasValue &&
                    ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType)).pairs.ContainsKey(value))
                    caption = ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType)).pairs[value];

            }
            catch (Exception)
            {
            }
            finally
            {
                dp.Graphics.DrawString(caption, this.font, foreBrush,
                    dp.Graphics.ClipBounds);
                int width = (int)dp.Graphics.ClipBounds.Width;
                int requiredWidth = (int)dp.Graphics.MeasureString(caption, this.font).Width;
                NeedTooltip = requiredWidth > width;

            }

        }



        public override object Value
        {
            get
            {
                return value;
            }
            set
            {
                object key = null;
                // String input is parsed from quoted SQL-style text: "'5'" is trimmed to "5" and
                // parsed to 5, then kept only if pairs has that key. An unparsable or unknown
                // string leaves the current value unchanged.
                if (value != null && value.GetType() == typeof(string))
                {
                    try
                    {
                        key = Convert.ToInt32((((string)value).Trim("'".ToCharArray())));

                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Non-string input is stored directly. Null or DBNull clears the value;
                    // anything else is converted with Convert.ToInt32, whether or not pairs
                    // contains it.
                    key = value;

                    if (value == null || value is DBNull)
                    {
                        this.value = null;
                    }
                    else
                        this.value = Convert.ToInt32(value);
                }
                // For non-string input, key is the original object, so a match here can only
                // reassign the number already converted above.
                if (key != null)
                    if ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs.ContainsKey(key))
                        this.value = Convert.ToInt32(key);
            }
        }

        /// <summary>
        /// Rebuilds an open editor's list and tries to keep the current selection, returning true
        /// when something is selected afterwards. With reload false, or for enum field types, the
        /// list is only cleared, so the result is false.
        /// </summary>
        public bool RefreshValues(Control editor, bool reload)
        {
            IDataReader dr = null;
            try
            {
                int currentSelectedIndex = -1;

                int currentItemCount=0;
                // For a combo the remembered key is the cell's stored Value, not the combo's item.
                // It is int.MaxValue when the combo has no selection, which matches no row unless
                // a row has that key.
                int currentKey = 0 ;
                //the selected key, before the list is cleared
                switch (conreteDataType.EditorType)
                {
                    case EditorType.Combo:
                        currentKey = ((editor as ComboBox).SelectedIndex >= 0 ? Convert.ToInt32(Value) : int.MaxValue);
                        break;
                    case EditorType.Option:
                        currentKey = ((editor as RadioGroup).GetSelectedKey());
                        break;
                }
                //clear editor list
                switch (conreteDataType.EditorType)
                {
                    case EditorType.Combo:
                        (editor as ComboBox).Items.Clear();
                        break;
                    case EditorType.Option:
                        (editor as RadioGroup).ClearItems();
                        break;
                }
                //get fresh values from database
                if (reload && !(fieldType is MiriRex.StdLib.DataTypes.Enum.FieldType))
                {
                    // BaseSqlComand is expanded with RegistryHandler.Eval before it runs. Column 0
                    // is the integer key and column 1 the caption.
                    dr = Program.globalState.DatabaseConnection.ExecuteReader(RegistryHandler.Eval((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).BaseSqlComand));
                    while (dr.Read())
                    {
                        switch (conreteDataType.EditorType)
                        {
                            case EditorType.Combo:
                                (editor as ComboBox).Items.Add(new ComboItem(Convert.ToInt32(dr[0]),dr[1].ToString()));
                                break;
                            case EditorType.Option:
                                 (editor as RadioGroup).AddItem(Convert.ToInt32(dr[0]), dr[1].ToString());
                                break;

                        }
                        // currentItemCount equals the position of the row just added, because the
                        // list was emptied first. If several rows share currentKey, the last one
                        // wins.
                        int key = Convert.ToInt32(dr[0]);
                        
                        if (key == currentKey)
                        {
                            currentSelectedIndex = currentItemCount;
                        }
                        currentItemCount++;
                    }
                }
                // currentSelectedIndex stays -1 when no row matched, which clears the selection.
                switch (conreteDataType.EditorType)
                {
                    case EditorType.Combo:
                        (editor as ComboBox).SelectedIndex=currentSelectedIndex;
                     break;
                    case EditorType.Option:
                        (editor as RadioGroup).updating = true;
                        (editor as RadioGroup).SetSelectedIndex(currentSelectedIndex);
                        (editor as RadioGroup).updating = false;
                     break;
                }

 
            }
            catch (Exception)
            {
            }
            finally
            {
                // Any error while filling is swallowed. The reader is still closed, and the return
                // value reflects whatever selection the editor has at that point.
                if (dr != null)
                    dr.Close();
            }
            switch (conreteDataType.EditorType)
            {
                case EditorType.Combo:
                    return (editor as ComboBox).SelectedIndex >= 0;
                case EditorType.Option:
                    return (editor as RadioGroup).GetSelectedIndex() >= 0;
                default: 
                    return false;
            }
        }

        /// <summary>
        /// Conditions are typed as free text; GetValue returns that text when given a TextBox.
        /// </summary>
        public override Control CreateConditionEditor()
        {
            return new TextBox();
        }


        /// <summary>
        /// For non-enum types the items come from the database, using SqlCommand when BaseSqlComand
        /// is null. Enum types get a ComboBox filled from pairs, which replaces any editor made by
        /// the first switch.
        /// </summary>
        public override Control CreateEditor(Rectangle rect)
        
        {
            Control editor=null;
            switch (conreteDataType.EditorType)
            {
                case EditorType.Combo:
                    editor = new ComboBox();
                  
                 break;
                case EditorType.Option:
                    editor = new RadioGroup();
                    break;
            }
            if (!(fieldType is MiriRex.StdLib.DataTypes.Enum.FieldType))
            {
                IDataReader dr = null;
                try
                {
                    if ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).BaseSqlComand == null)
                    {
                        dr = Program.globalState.DatabaseConnection.ExecuteReader(RegistryHandler.Eval((string)(FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).SqlCommand));
                    }
                    else
                    {
                        dr = Program.globalState.DatabaseConnection.ExecuteReader(RegistryHandler.Eval(((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).BaseSqlComand)));
                    }

                    int selectedIndex = -1;
                    int comboIndex=0;
                    while (dr.Read())
                    {
                        // A null caption is shown as the translated Core.NullValue text.
                        string itemText = dr[1] == null ?
                         Program.translator.Translate("Core.NullValue", "NULL VALUE") : dr[1].ToString();

                        switch (conreteDataType.EditorType)
                        {
                            case EditorType.Combo:
                                comboIndex = (editor as ComboBox).Items.Add(new ComboItem(Convert.ToInt32(dr[0]),itemText));
                                break;
                            case EditorType.Option:
                                // A radio option's index is the number of controls in the group
                                // before the option is added.
                                comboIndex = (editor as RadioGroup).Controls.Count;
                                (editor as RadioGroup).AddItem(Convert.ToInt32(dr[0]),itemText);
                                
                               
                                break;
                        }
                        // The key is unboxed with a direct int cast here, unlike the
                        // Convert.ToInt32 used above, so column 0 must already hold an int. Any
                        // other type throws and is logged below.
                        if ((int)(dr[0]) == value)
                            selectedIndex = comboIndex ;
                    }
                    switch (conreteDataType.EditorType)
                    {
                        case EditorType.Combo:
                            (editor as ComboBox).SelectedIndex = selectedIndex;
                            // Width, Left and Top are set below for every editor, but the cell's
                            // height only here, so the radio group and the enum combo are not
                            // given it.
                            editor.Height = rect.Height;

                            break;
                        case EditorType.Option:
                            (editor as RadioGroup).updating = true;
                            (editor as RadioGroup).SetSelectedIndex(selectedIndex);
                            (editor as RadioGroup).updating = false;

                            break;
                    }
                  }
                catch (Exception e)
                {
                    // Load errors are logged, and the partly filled editor is still returned.
                    Program.globalState.Logger.Add("Error loading the values of a ListCell editor!", LogLevel.ERROR);
                    Program.globalState.Logger.Add(e, LogLevel.ERROR);
                    
                }
                finally
                {
                    if (dr != null)
                        dr.Close();
                }
            }
            else
            {
                editor = new ComboBox();
                
                foreach (Object obj in (FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs.Keys)
                {
                    int index = (editor as ComboBox).Items.Add(new ComboItem(Convert.ToInt32(obj),
                    ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs[obj])));
                    // Selects the entry whose key equals the stored value; with no match the combo
                    // stays unselected.
                    if (Convert.ToInt32(obj) == value) (editor as ComboBox).SelectedIndex = index;


                }
            }
            editor.Width = rect.Width;
            editor.Left = rect.Left;
            editor.Top = rect.Top;
            return editor;
        }

        /// <summary>
        /// Linear search of the Combo type's parallel captions and values arrays. Returns the value
        /// at the first caption equal to the argument, or null.
        /// </summary>
        private Object FindValueByCaption(string caption)
        {
            for (int i = 0; i < (FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).captions.Length; i++)
            {
                if ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).captions[i] ==caption)
                    return (FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).values[i];
            }
            return null;
        }

        public override void SaveEditorValue(System.Windows.Forms.Control editor)
        {
            // A key is copied only when the editor has a selection, so an unselected editor leaves
            // the stored value as it was.
            switch (conreteDataType.EditorType)
            {
                
                case EditorType.Combo:
                    if ((editor as ComboBox).SelectedIndex > -1)
                        value = ((editor as ComboBox).SelectedItem as ComboItem).Key;
                break;
                case EditorType.Option:
                    if ((editor as RadioGroup).GetSelectedIndex() > -1)
                        value = ((editor as RadioGroup).GetSelectedKey());
                break;
            }
        }

        public override string ToString()
        {
            // An empty string stands for no value; otherwise the caption for the key is returned.
            if (value == null)
                return "";
            return ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs[value]);
        }

        /// <summary>
        /// Cells without a value sort after everything else. Two ListCells compare by caption; if a
        /// caption lookup throws, for example because a key is missing from pairs, the integer keys
        /// are compared instead. Any other object is compared as text with this caption.
        /// </summary>
        public override int CompareTo(object obj)
        {
            if (Value == null)
                return 1;
            if (obj is ListCell)
            {
                int result = 0;
                try
                {
                    result = ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs[value])
                        .CompareTo(((((((obj as ListCell).FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs[(obj as ListCell).value])))));
                }
                catch (Exception)
                {

                    result = value.Value.CompareTo((int)((obj as ListCell).Value));
                }
                return result;
            }
            else
            {
               return ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs[value]).CompareTo(obj.ToString());
                    
            }
        }

        public override string SqlString
        {
            get
            {
                // The bare integer key with no quotes, so 7 gives 7; no value gives NULL.
                return value == null ? "NULL" : value.ToString();
            }
        }

        public override bool IsOperatorSupported(ConditionOperator op)
        {
            // Every condition operator is accepted.
            return true;
        }

        public override bool Contains(object value)
        {
            if (this.value == null)
                return false;
            // Case-insensitive substring match on the caption, so caption "Active" contains "act".
            // A cell without a value never matches.
            return ((FieldType as MiriRex.StdLib.DataTypes.Combo.DataType).pairs[this.value]).ToLower().IndexOf(value.ToString().ToLower()) > -1;
        }
    }
}
