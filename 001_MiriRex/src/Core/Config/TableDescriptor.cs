using System.Collections.Generic;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// A table of tabledef.xml: its database table, the view the grid shows, its fields and editor pages.
    /// </summary>
    class TableDescriptor
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string DbTable { get; set; }
        public string View { get; set; }
        public string NextKeyAddin { get; set; }
        public string InsertCommand { get; set; }
        public string UpdateCommand { get; set; }
        public bool AutoInsert { get; set; } = true;
        public bool AutoUpdate { get; set; } = true;
        public List<FieldDescriptor> Fields { get; set; } = new List<FieldDescriptor>();
        public List<TablePage> Pages { get; set; } = new List<TablePage>();
    }

    /// <summary>
    /// A page of the record editor of a table.
    /// </summary>
    class TablePage
    {
        public TablePage(string name, string caption)
        {
            Name = name;
            Caption = caption;
        }

        public string Name { get; set; }
        public string Caption { get; set; }
    }
}
