/*
 * Hands out the next ID for a table from the ranges in SyncTableIDs, matched by table name through
 * SyncTables. It uses the active range that is not used up; if there is none, it activates the
 * first unused range and queries again. The current ID is stored in global state and then
 * advanced. When it equals the range's end ID, the range is marked used up and the table's other
 * unused ranges are reactivated from their start IDs. Columns are read by position: 0 is id, 1
 * currentid, 2 endid and 6 tableid.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Sync.UI;
using LorleRen.MiriRex.Core;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
  class SelectNextKey : IAction
  {
    #region IAction Members

    public void Run(Dictionary<string, object> inputParams)
    {
      // A missing "table" key throws KeyNotFoundException, and a non-string value becomes null.
      string tableName = inputParams["table"] as string;
      // The "database" parameter only shapes the global-state key; the query always runs on
      // GS.DatabaseConnection.
      string dbName = "";

      IConnection cn = null;

      if (inputParams.ContainsKey("database"))
      {
        dbName = inputParams["database"] as string;
      }

      cn = GS.DatabaseConnection;

      // Single quotes are doubled so the name fits inside the quoted literal, and null becomes an
      // empty name.
      string safeTableName = (tableName ?? "").Replace("'", "''");
      string sqlString = String.Format("SELECT s.id, s.currentid, s.endid, s.startid, s.usedup, s.active, s.tableid FROM SyncTableIDs s inner join Synctables st on s.tableID = st.id where st.name='{0}' AND s.active=1 AND s.usedUp=0", safeTableName);
      IDataReader cr = cn.ExecuteReader(sqlString);
      if (!cr.Read())
      {
        // Unlike the first query, this one ignores the active flag, so it finds any range that
        // still has IDs.
        string sqlStringAll = String.Format("SELECT s.id, s.tableid FROM SyncTableIDs s inner join Synctables st on s.tableID = st.id where st.name='{0}' AND s.usedUp=0", safeTableName);
        IDataReader cr2 = cn.ExecuteReader(sqlStringAll);
        if (cr2.Read())
        {
          string sqlStr = String.Format("update synctableids set active=1 where id = {0}", cr2[0].ToString());
          cn.ExecuteNonQuery(sqlStr);
          cr = cn.ExecuteReader(sqlString);
          cr.Read();
          cr2.Close();
        }
        else
          throw new System.Exception("The sync.select_next_key can't find any key.");
      }

      // The casts need int columns. For example, currentid 10 and endid 10 hand out 10 and then
      // retire the range. The keys are "NextKey.<db>.<table>" and "NextKey.<table>", so table
      // Orders with no database gives "NextKey..Orders" and "NextKey.Orders".
      if ((int)cr[1] == (int)cr[2])
      {
        // Fetching is over
        Program.globalState[String.Format("NextKey.{0}.{1}", dbName, tableName)] = (int)cr[1];
        Program.globalState[String.Format("NextKey.{0}", tableName)] = (int)cr[1];
        string sqlStrUpdate = String.Format("update SyncTableIDs set currentID = {1} where ID={0}", cr[0], Convert.ToString((int)cr[1] + 1));
        cn.ExecuteNonQuery(sqlStrUpdate);
        sqlString = String.Format("update SyncTableIDs set usedUp=1 where ID={0}", cr[0].ToString());
        sqlStrUpdate = String.Format("update SyncTableIDs set active=1, currentID = startID where tableID={0} and usedUp = 0", cr[6]);
        // The exhausted range is marked used up before the reactivation below runs, which keeps it
        // out of that update. The update resets currentID to startID on every still-unused range
        // of the table.
        cn.ExecuteNonQuery(sqlString);
        cn.ExecuteNonQuery(sqlStrUpdate);
      }
      else
      {
        // Still in the middle of fetching
        Program.globalState[String.Format("NextKey.{0}.{1}", dbName, tableName)] = (int)cr[1];
        Program.globalState[String.Format("NextKey.{0}", tableName)] = (int)cr[1];
        // For example, currentid 5 and endid 10 hand out 5 and store 6 as the next current ID.
        string sqlStrUpdate = String.Format("UPDATE SyncTableIDs SET currentID = {0} WHERE ID={1}", Convert.ToString((int)cr[1] + 1), cr[0]);
        cn.ExecuteNonQuery(sqlStrUpdate);
      }
      cr.Close();
    }

    #endregion
  }
}
