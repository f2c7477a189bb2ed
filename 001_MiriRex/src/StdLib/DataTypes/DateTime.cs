/*
 * Supplies the date/time field type for the StdLib. Each cell it makes is a DateTimeCell that
 * stores ticks, with -1 meaning no value.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.CellTypes;
namespace LorleRen.MiriRex.StdLib.DataTypes
{
  class DateTime : IDataTypeFactory
  {
    #region ICreator Members

    /// <summary>
    /// Params is not read; each call returns a new FieldType.
    /// </summary>
    public IDataType CreateDataType(Dictionary<string, object> Params)
    {
      return new FieldType();
    }

    #endregion
    private class FieldType : IDataType
    {
      #region IDataType Members
      protected const int defaultFieldWidth = 5;

      public int DefaultFieldWidth
      {
        get { return defaultFieldWidth; }
      }

      public IDataHandler CreateHandler()
      {
        // A fresh handler starts empty, with -1 ticks.
        return new DateTimeCell(-1, this);
      }

      public List<string> ParameterNames
      {
        // A new empty list on every call, so callers may change it without affecting this type.
        get { return new List<string>(); }
      }

      public string Parameter(string name)
      {
        return String.Empty;
      }

      #endregion
      #region IDataType Members


      /// <summary>
      /// null and DBNull both give an empty cell with -1 ticks. Any other value goes through
      /// Convert.ToDateTime, so an unparseable string throws FormatException.
      /// </summary>
      public object CreateGridCell(object value)
      {
        if (value != DBNull.Value && value != null)
        {
          return new DateTimeCell(Convert.ToDateTime(value).Ticks, this);
        }
        else
        {
          return new DateTimeCell(-1, this);
        }
      }

      #endregion

      #region IDataType Members


      object IDataType.Parameter(string name)
      {
        throw new Exception("The method or operation is not implemented.");
      }

      #endregion
    }
  }
}
