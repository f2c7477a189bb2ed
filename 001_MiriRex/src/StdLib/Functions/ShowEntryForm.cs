/*
 * Shows an entry dialog for a named table and, if the user confirms, copies each field's value
 * into global state under keys such as "orders.name". Run copies the stored table's fields, pages,
 * name and caption into a fresh descriptor, so the caption override and the disabled auto insert
 * and update affect only this copy. It then builds a single row of data handlers and hands it to
 * MvRecordEditor; no database is touched here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.Functions
{
    class ShowEntryForm : IAction
    {
        public void Run(Dictionary<string, object> parameters)
        {
            TableDescriptor tableDescriptor = new TableDescriptor();
            // The name is lowercased before lookup, so "Orders" is looked up as "orders"; a
            // missing parameter or an unknown table is logged and then thrown.
            if (parameters.ContainsKey("tablename") && Program.globalState.Tables.ContainsKey(parameters["tablename"].ToString().ToLower()))
            {
                tableDescriptor.Fields = Program.globalState.Tables[parameters["tablename"].ToString().ToLower()].Fields;
                tableDescriptor.Pages = Program.globalState.Tables[parameters["tablename"].ToString().ToLower()].Pages;
                tableDescriptor.Name = Program.globalState.Tables[parameters["tablename"].ToString().ToLower()].Name;
                tableDescriptor.Caption = Program.globalState.Tables[parameters["tablename"].ToString().ToLower()].Caption;
            }
            else
            {
                Exception e = new Exception("Tablename or Table not found!"); 
                Program.globalState.Logger.Add(e, LogLevel.Error);
                throw e;
            }

            tableDescriptor.AutoInsert = false;
            tableDescriptor.AutoUpdate = false;
            if (parameters.ContainsKey("caption"))
                tableDescriptor.Caption = parameters["caption"].ToString();

            DataRow row = GetTable(tableDescriptor);
            MvRecordEditor dialog = new MvRecordEditor(row, tableDescriptor, false);
            dialog.Text = tableDescriptor.Caption;
            // On cancel nothing is copied here, though the editor's constructor has already
            // published each field's starting value to global state.
            if (dialog.ShowDialog() == DialogResult.OK)
                foreach (FieldDescriptor desc in tableDescriptor.Fields)
                    Program.globalState[tableDescriptor.Name + "." + desc.Name] = (row[desc.Name] as IDataHandler).Value;
        }

        /// <summary>
        /// Every column holds IDataHandler objects and each cell gets a new handler from its
        /// field's factory; the row is never added to the table, so it stays Detached.
        /// </summary>
        private DataRow GetTable(TableDescriptor tableDescriptor)
        {
            DataTable table = new DataTable();

            foreach (FieldDescriptor desc in tableDescriptor.Fields)
                table.Columns.Add(desc.Name, typeof(IDataHandler));

            DataRow row = table.NewRow();
            foreach (FieldDescriptor desc in tableDescriptor.Fields)
            {
                row[desc.Name] = desc.DataTypeFactory.CreateDataType(desc.Parameters).CreateHandler();
            }
            return row;
        }
    }
}
