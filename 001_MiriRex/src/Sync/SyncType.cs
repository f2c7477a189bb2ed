/*
 * Pairs a kind of synchronization with a stage of the run. Both are set through the constructor,
 * but the public fields can still be changed afterwards.
 */
using System;

namespace LorleRen.MiriRex.Sync
{
  class SyncType
  {
    #region Type-/Stage-Enums
    public enum Types {

      INCREMENTAL = 0,
      PRIORITY_INCREMENTAL = 1,
      STRUCTURE_UPDATE = 2,
      INITIALIZE_WITH_BACKUP = 3,
      RESTORE_WITH_BACKUP = 4,
      INITIALIZE_WITH_UPLOAD = 5,
      SYNCVERSION_CHANGE = 6
    }

    public enum Stages {

      UPLOAD = 0,
      DOWNLOAD = 1,
      NEXT = 2,
      STRUCTURE = 3,
      START = 4
    }
    #endregion

    #region Public fields
    public Types Type;
    public Stages Stage;
    #endregion

    #region Constructors
    public SyncType(Types type, Stages stage) {
      Type = type;
      Stage = stage;
    }
    #endregion
  }
}
