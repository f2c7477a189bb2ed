/*
 * Holds the display and editing settings of one field: name and caption, width, flags for
 * visibility, editing, required input, filtering, key and default ordering, a page, free-form
 * parameters, a data type factory and two lists of related fields. Every member is a plain get/set
 * store except Name, which also overwrites Caption.
 */
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    class FieldDescriptor
    {
        string name;
        public string Name
        {
            get { return name; }
            // Setting Name copies the value into Caption as well, so a caption that differs from
            // the name must be assigned after Name or it is lost.
            set
            {
                name = value;
                caption = value;
            }
        }
        string caption;
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        /// <summary>
        /// Width starts at -1 until assigned; visible, editable, required and filter start true,
        /// while key and default order start false.
        /// </summary>
        int width=-1;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        bool visible = true;
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        bool editable = true;
        public bool Editable
        {
            get { return editable; }
            set { editable = value; }
        }
        bool required = true;
        public bool Required
        {
            get { return required; }
            set { required = value; }
        }
        bool filter = true;
        public bool Filter
        {
            get { return filter; }
            set { filter = value; }
        }
        bool key = false;
        public bool Key
        {
            get { return key; }
            set { key = value; }
        }
        bool defaultOrder=false;
        public bool DefaultOrder
        {
            get { return defaultOrder; }
            set { defaultOrder = value; }
        }
        string page;
        public string Page
        {
            get { return page; }
            set { page = value; }
        }

        /// <summary>
        /// Starts as an empty dictionary, and the setter replaces it as a whole rather than merging
        /// entries.
        /// </summary>
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        public Dictionary<string, object> Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        IDataTypeFactory dataTypeFactory;
        public IDataTypeFactory DataTypeFactory
        {
            get { return dataTypeFactory; }
            set { dataTypeFactory = value; }
        }

        /// <summary>
        /// Both lists are public fields that start empty, and nothing in this class adds to them.
        /// </summary>
        public List<FieldDescriptor> DependencyChildList = new List<FieldDescriptor>();
        public List<FieldDescriptor> DependencyParentList = new List<FieldDescriptor>();

    }
}
