using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace LorleRen.MiriRex.MvInterface
{
    /// <summary>
    /// There are five distinct values. Every other name is an alias with the same value, so a case
    /// for Eq also matches Equals, Equal and eq.
    /// </summary>
    public enum ConditionOperator
    {
        Smaller,
        Equals,
        Bigger,
        Contains,
        NotEquals,
        /// <summary>
        /// There are no separate or-equal members. le and ge share the values of Smaller and
        /// Bigger.
        /// </summary>
        LessThen = Smaller,
        Less = Smaller,
        le = Smaller,
        Equal = Equals,
        Eq = Equals,
        eq = Equals,
        GreaterThan = Bigger,
        Greater = Bigger,
        More = Bigger,
        ge = Bigger,
        like = Contains,
        NotEqual = NotEquals,
        Neq = NotEquals,
        ne = NotEquals
    }

    /// <summary>
    /// This class must be implemented by any type of data that migth be shown in a
    /// data browser. 
    /// The system will convert to database values before running a query.
    /// The Value property must return the actual values.
    /// SqlStrin must return the value in a convenitent way that if can be used directly in an SQL query. For example, strings 
    /// will have a single quote on the left and on the right. Decimals must use a "." instead of a "," as decimal separator.
    /// A convenient algorithm for implementing some of these methods might be the usage of a convereter. A converter can have a Convert
    /// method that converts a certain value (datetime, scale) to a string and ConvertBack converts back from string to the desired value.
    /// </summary>
    public interface IDataHandler : IComparable
    {
        Control CreateEditor(Rectangle rect);

        Control CreateConditionEditor();

        void Paint(DrawParams dp);

        void SaveEditorValue(Control editor);

        object GetEditorValue(Control editor);

        object Value
        {
            set;
            get;
        }

        bool Contains(object value);

        object GetConditionEditorValue(Control c);

        /// <summary>
        /// Aliases share values, so supporting like also means supporting Contains.
        /// </summary>
        bool IsOperatorSupported(ConditionOperator op);

        string SqlString
        {
            get;
        }

        /// <summary>
        /// An implementation may set this while painting. PhotoCell's stays false until its first
        /// Paint.
        /// </summary>
        bool NeedTooltip
        {
            get;
        }

        Control GetTooltip(Color backGroundColor, int maxWidth);
    }
}
