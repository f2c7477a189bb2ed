/*
 * Runs the statement in the "sql" parameter on the shared database connection, after passing it
 * through the registry's Eval, and shows a wait cursor while it runs. Without a reg_key it runs as
 * a non-query. With a non-empty reg_key it stores the first value of the result as a string in
 * global state under that key, or null when the query fails or yields nothing.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Functions
{
  class ExecuteSql : IAction
  {
    #region IAction Members

    public void Run(Dictionary<string, object> parameters)
    {
      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
      string sql = Program.globalState.RegistryHandler.Eval(parameters["sql"].ToString());
      MvInterface.Database.IConnection connection = Program.globalState.DatabaseConnection;

      string retKey = parameters.ContainsKey("reg_key") ? parameters["reg_key"].ToString() : "";

      // The result slot is cleared before the query runs, so a failed or empty query leaves null
      // rather than an old value.
      Program.globalState[retKey] = null;

      if (String.IsNullOrEmpty(retKey))
      {
        connection.ExecuteNonQuery(sql);
      }
      else
      {
        object scalar = null;
        try
        {
          scalar = connection.ExecuteScalar(sql);
        }
        catch (Exception)
        {
          Program.globalState[retKey] = null;
          System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
          return;
        }
        // A NULL column (DBNull) and a missing row (null) are both stored as null, so readers of
        // the key see one "no value" case.
        if (scalar != DBNull.Value && scalar != null)
        {
          Program.globalState[retKey] = scalar.ToString();
        }
        else
        {
          Program.globalState[retKey] = null;
        }
      }

      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
    }

    #endregion
  }
}
