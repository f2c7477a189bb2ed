/*
 * Defines the base of a grid cell that holds a value and can paint it, build an editor for it,
 * read an edited value back, express it as SQL and report which filter operators apply. Paint
 * simply forwards to the subclass's PaintValue, and the condition-editor methods reuse the
 * ordinary editor and GetValue.
 */
using LorleRen.MiriRex.StdLib.UI;
using System;
using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    public abstract class GridCell:IDataHandler, IComparable
    {        
        public abstract object Value { get; set; }

      
        public abstract void PaintValue(DrawParams dp);
        public abstract Control CreateEditor(Rectangle rect);
        public abstract void SaveEditorValue(Control editor);
        public abstract bool IsOperatorSupported(ConditionOperator op);
        public abstract string SqlString{ get;}

        /// <summary>
        /// Subclasses set this while painting to record whether the content is cut off.
        /// </summary>
        public virtual bool NeedTooltip { get { return needTooltip; } set { needTooltip= value; } }
        public virtual Control GetTooltip(Color backGroundColor,int maxwidth) 
        {
            // The tooltip shows ToString, so an empty value appears as "NULL".
            return new MvTooltip(backGroundColor, maxwidth,this.ToString());
        }

        public override string ToString()
        {
            if (Value != null) return Value.ToString();
            return "NULL";
        }

        public virtual object GetValue(Control editor)
        {
            return editor.Text;
        }


        private Color backgroundColor  = Color.Transparent;

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set
            { 
                backgroundColor=value;
                // Transparent means no fill, so no brush is kept; any other color caches a brush
                // from CellPaintContext.
                if (Color.Transparent.Equals(value))
                {
                    backgroundBrush = null;
                    return;
                }

                backgroundBrush=CellPaintContext.GetBrush(value);
            }
        }
        private Brush backgroundBrush;
        public MvInterface.IDataType FieldType;

        public void Paint(DrawParams dp)
        {
            PaintValue(dp);
        }

        #region IComparable Members
        /// <summary>
        /// By default every cell compares equal; subclasses override this to give a real ordering.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            return 0;
        }
        #endregion
        
        #region IDataHandler Members

        public virtual Control CreateConditionEditor()
        {
            // Built with an empty rectangle, so the editor starts at zero size at the origin.
            return CreateEditor(new Rectangle(0, 0, 0, 0));
        }
        #endregion

        #region IDataHandler Members

        public object GetEditorValue(Control editor)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        public virtual bool Contains(object value)
        {
            // Case-insensitive substring test: Value "Hello" contains "ELL". A null Value never
            // matches, and the argument must not be null.
            return Value != null && Value.ToString().ToLower().IndexOf(value.ToString().ToLower()) > -1;
        }

        #region IDataHandler Members

        public virtual object GetConditionEditorValue(Control c)
        {
            return GetValue(c);
        }
        #endregion



        /// <summary>
        /// Static, so one brush is shared by every cell of every subclass.
        /// </summary>
        protected static SolidBrush foreBrush =new  SolidBrush(Color.Black);

        private bool needTooltip = false;

    }
}
