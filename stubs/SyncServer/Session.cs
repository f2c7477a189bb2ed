// Part of the sync server stand-in (see Program.cs): one client connection, message by message as
// SyncClient.cs and RemoteCall.cs send them. Every answer is built from the store and the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Sync.Types;
using Mono.Data.Sqlite;
using WireBoolean = LorleRen.MiriRex.Sync.Types.Boolean;
using WireByte = LorleRen.MiriRex.Sync.Types.Byte;
using WireString = LorleRen.MiriRex.Sync.Types.String;

namespace SyncServer
{
    class Session
    {
        private readonly Store store;
        private readonly Stream network;
        private LoggedStream input;
        private readonly MemoryStream output = new MemoryStream();
        private bool loggedIn;
        private int clientId;
        private bool uploaded;
        private byte syncType;
        private long since, upto;
        private HashSet<long> scenarioTables;
        private List<TableInfo> tables;
        private readonly Dictionary<long, DataTable> codecs = new Dictionary<long, DataTable>();

        public Session(Store store, Stream network)
        {
            this.store = store;
            this.network = network;
        }

        /// <summary>Serves requests until the client closes the connection.</summary>
        public void Run()
        {
            input = new LoggedStream(network, null);
            byte[] header = new byte[8];
            input.Read(header, 0, 8);
            if (header[0] != 0x4D || header[1] != 0x4E || header[2] != 0x47)
                throw new ProtocolException("Not a MiriRex client header");
            while (true)
            {
                Send();
                byte command = input.ReadOneByte();
                if (!loggedIn && command != 0x61 && command != 0x80)
                {
                    Error(3, "Not logged in.");
                    continue;
                }
                switch (command)
                {
                    case 0x61: Login(); break;
                    case 0x7D: ChangePassword(); break;
                    case 0x80: loggedIn = false; output.WriteByte(0x80); break;
                    case 0x81: ClientError(); break;
                    case 0x02: StartSync(); break;
                    case 0x03: Upload(); break;
                    case 0x04: Download(); break;
                    case 0x05: input.ReadOneByte(); output.WriteByte(0x05); break;
                    case 0x91: RemoteCall(); break;
                    case 0x92: Poll(); break;
                    default:
                        Error(4, "Unknown request " + command);
                        Send();
                        return;
                }
            }
        }

        private void Send()
        {
            if (output.Length == 0)
                return;
            output.WriteTo(network);
            network.Flush();
            output.SetLength(0);
        }

        /// <summary>An error answer as SyncException reads it: 0xFF, Integer code, Date, String message.</summary>
        private void Error(int code, string message)
        {
            output.WriteByte(0xFF);
            Integer.Serialize(output, code);
            new Date { AsDateTime = DateTime.Now }.Serialize(output);
            WireString.Serialize(output, message);
        }

        private void Login()
        {
            string user = WireString.StaticDeSerializer(input);
            string password = WireString.StaticDeSerializer(input);
            Integer.StaticDeSerializer(input);
            WireString.StaticDeSerializer(input);
            WireString.StaticDeSerializer(input);
            RawInteger.StaticDeSerializer(input);
            WireString.StaticDeSerializer(input);
            WireString.StaticDeSerializer(input);
            string login = user == null ? null : user.Substring(user.IndexOf(';') + 1);
            using (SqliteConnection c = store.Open())
            {
                object id = Store.Scalar(c, "SELECT id FROM SyncClients WHERE login = " + Store.Quote(login) + " AND password = " + Store.Quote(password));
                if (id == null || password == null)
                {
                    Error(1, "Invalid user name or password.");
                    return;
                }
                loggedIn = true;
                clientId = Convert.ToInt32(id);
                uploaded = false;
                tables = store.Tables(c);
                MemoryStream announcements = new MemoryStream();
                int count = 0;
                using (SqliteDataReader r = Store.Query(c, "SELECT id, text, blocking, link, date, extra FROM SyncAnnouncements ORDER BY id"))
                {
                    for (; r.Read(); count++)
                    {
                        RawInteger.Serialize(announcements, r[0]);
                        WireString.Serialize(announcements, r[1]);
                        WireBoolean blocking = new WireBoolean();
                        blocking.SetValue(r[2]);
                        blocking.Serialize(announcements);
                        WireString.Serialize(announcements, r[3]);
                        Date date = new Date();
                        date.SetValue(r[4]);
                        date.Serialize(announcements);
                        WireString.Serialize(announcements, r[5]);
                    }
                }
                output.WriteByte(0x61);
                RawInteger.Serialize(output, count);
                announcements.WriteTo(output);
                WireString.Serialize(output, Guid.NewGuid().ToString());
            }
        }

        private void ChangePassword()
        {
            string password = WireString.StaticDeSerializer(input);
            if (string.IsNullOrEmpty(password))
            {
                Error(9, "The new password can't be empty.");
                return;
            }
            Write(c => Store.Execute(c, "UPDATE SyncClients SET password = " + Store.Quote(password) + " WHERE id = " + clientId));
            output.WriteByte(0x7D);
        }

        /// <summary>The client's error file: UTF-8 text up to C0 80.</summary>
        private void ClientError()
        {
            List<byte> text = new List<byte>();
            while (text.Count < 2 || text[text.Count - 2] != 0xC0 || text[text.Count - 1] != 0x80)
                text.Add(input.ReadOneByte());
            Console.WriteLine("client {0} reports: {1}", clientId, System.Text.Encoding.UTF8.GetString(text.ToArray(), 0, text.Count - 2));
            output.WriteByte(0x81);
        }

        /// <summary>Runs a change under the write lock, with ServerSession naming this client for the log.</summary>
        private void Write(Action<SqliteConnection> change)
        {
            lock (store.WriteLock)
            {
                using (SqliteConnection c = store.Open())
                using (SqliteTransaction transaction = c.BeginTransaction())
                {
                    Store.Execute(c, "UPDATE ServerSession SET clientid = " + clientId);
                    change(c);
                    Store.Execute(c, "UPDATE ServerSession SET clientid = 0");
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// A new client (79) gets the whole database (66). Otherwise the client first sends its changes (17),
        /// then gets the changes made since its last sync by others (18); so does the result of a remote call (111).
        /// A client listed in SyncStructureUpdates first gets the whole structure (51), once.
        /// </summary>
        private void StartSync()
        {
            byte[] options = ByteArray.StaticDeSerializer(input);
            string last = new Long(input).AsSQLValue;
            since = last == "NULL" ? 0 : long.Parse(last);
            if (options[0] == 111)
                syncType = 18;
            else if (options[0] == 79)
                syncType = 66;
            else
                syncType = uploaded ? (byte)18 : (byte)17;
            scenarioTables = null;
            using (SqliteConnection c = store.Open())
            {
                if (options[0] != 111 && options.Length >= 5)
                {
                    scenarioTables = new HashSet<long>();
                    using (SqliteDataReader r = Store.Query(c, "SELECT tableID FROM SyncTablesToScenario WHERE scenarioID = " + BitConverter.ToInt32(options, 1)))
                        while (r.Read())
                            scenarioTables.Add(Convert.ToInt64(r[0]));
                }
                if (syncType == 17 && Convert.ToInt32(Store.Scalar(c, "SELECT count(*) FROM SyncStructureUpdates WHERE clientid = " + clientId)) > 0)
                {
                    Store.Execute(c, "DELETE FROM SyncStructureUpdates WHERE clientid = " + clientId);
                    syncType = 51;
                }
                upto = syncType == 17 || syncType == 51 ? since : Convert.ToInt64(Store.Scalar(c, "SELECT IFNULL(MAX(seq), 0) FROM ServerLog"));
            }
            output.WriteByte(0x02);
            output.WriteByte(syncType);
            output.Write(BitConverter.GetBytes(upto), 0, 8);
        }

        private DataTable Codec(TableInfo t)
        {
            if (!codecs.ContainsKey(t.Id))
                codecs.Add(t.Id, t.NewDataTable());
            return codecs[t.Id];
        }

        private TableInfo Table(long id)
        {
            TableInfo t = tables.FirstOrDefault(x => x.Id == id);
            if (t == null)
                throw new ProtocolException("Invalid table id:" + id);
            return t;
        }

        /// <summary>A field's value from the codec as SQLite takes it (binary as X'..').</summary>
        private static string Value(DataTable codec, FieldInfo f)
        {
            string value = codec.FieldSqlValues[f.Power];
            if (codec.FieldTypes[f.Power] is LongByteArray && value.StartsWith("0x"))
                return "X'" + value.Substring(2) + "'";
            return value;
        }

        private string Where(TableInfo t, string key)
        {
            DataTable codec = Codec(t);
            codec.DeSerializeKey(key);
            return string.Join(" AND ", t.Keys.Select(k => "[" + k.Name + "] = " + Value(codec, k)).ToArray());
        }

        /// <summary>The client's changes (0x03 records); a record that can't be applied is reported back in the log.</summary>
        private void Upload()
        {
            List<KeyValuePair<string, string>> problems = new List<KeyValuePair<string, string>>();
            Write(c =>
            {
                byte mod;
                while ((mod = input.ReadOneByte()) != (byte)ModificationType.End)
                {
                    byte[] body = new byte[RawInteger.StaticDeSerializer(input)];
                    input.Read(body, 0, body.Length);
                    MemoryStream record = new MemoryStream(body);
                    TableInfo t = null;
                    string key = null;
                    try
                    {
                        t = Table(RawInteger.StaticDeSerializer(record));
                        key = WireString.StaticDeSerializer(record);
                        Apply(c, (ModificationType)mod, t, key, record);
                    }
                    catch (Exception ex)
                    {
                        problems.Add(new KeyValuePair<string, string>((t == null ? "" : t.Name + ":") + key, ex.Message));
                    }
                }
            });
            uploaded = true;
            output.WriteByte(0x03);
            foreach (KeyValuePair<string, string> problem in problems)
            {
                output.WriteByte((byte)ModificationType.Insert);
                RawInteger.Serialize(output, 0);
                RawInteger.Serialize(output, 0);
                WireString.Serialize(output, problem.Key);
                new Date { AsDateTime = DateTime.Now }.Serialize(output);
                WireByte.Serialize(output, 1);
                Integer.Serialize(output, 5);
                WireString.Serialize(output, problem.Value);
            }
            output.WriteByte((byte)ModificationType.End);
        }

        private void Apply(SqliteConnection c, ModificationType mod, TableInfo t, string key, Stream record)
        {
            string where = Where(t, key);
            DataTable codec = Codec(t);
            switch (mod)
            {
                case ModificationType.Insert:
                    codec.DeSerialize(record);
                    Store.Execute(c, string.Format("INSERT OR REPLACE INTO [{0}] ({1}) VALUES ({2})", t.Name,
                        string.Join(", ", t.Fields.Select(f => "[" + f.Name + "]").ToArray()),
                        string.Join(", ", t.Fields.Select(f => Value(codec, f)).ToArray())));
                    break;
                case ModificationType.Update:
                    ulong bits = ByteArray.ConvertToUInt64(ByteArray.StaticDeSerializer(record));
                    codec.DeSerialize(record, bits);
                    string[] set = t.Fields.Where(f => f.KeyOrder == 0 && (bits & (1UL << f.Power)) != 0).Select(f => "[" + f.Name + "] = " + Value(codec, f)).ToArray();
                    if (set.Length > 0)
                        Store.Execute(c, string.Format("UPDATE [{0}] SET {1} WHERE {2}", t.Name, string.Join(", ", set), where));
                    break;
                case ModificationType.Delete:
                    Store.Execute(c, string.Format("DELETE FROM [{0}] WHERE {1}", t.Name, where));
                    break;
                default:
                    throw new ProtocolException("Unknown modification " + mod);
            }
        }

        private bool Sent(TableInfo t)
        {
            return t.Is("SyncTables") || t.Is("SyncFields") || scenarioTables == null || scenarioTables.Contains(t.Id);
        }

        /// <summary>0x04: the whole database after 66, SyncTables and SyncFields after 51, else the changes logged in (since, upto] by others.</summary>
        private void Download()
        {
            output.WriteByte(0x04);
            using (SqliteConnection c = store.Open())
            {
                if (syncType == 66 || syncType == 51)
                {
                    foreach (TableInfo t in tables.Where(x => syncType == 66 ? Sent(x) : x.Is("SyncTables") || x.Is("SyncFields")))
                    {
                        string sql = "SELECT * FROM [" + t.Name + "]" + (t.Is("SyncClients") ? " WHERE [id] = " + clientId : "")
                            + (t.Is("SyncFields") ? " ORDER BY TableId, CASE WHEN KeyOrder > 0 THEN 0 ELSE 1 END, KeyOrder, BitMaskPower" : " ORDER BY rowid");
                        using (SqliteDataReader row = Store.Query(c, sql))
                            while (row.Read())
                                Record(ModificationType.Insert, t, t.KeyOf(row), 0, row);
                    }
                }
                else
                    Changes(c);
            }
            output.WriteByte((byte)ModificationType.End);
        }

        private class Change
        {
            public long TableId;
            public string Key;
            public bool FirstInsert, Reinserted;
            public ulong Bits;
        }

        private void Changes(SqliteConnection c)
        {
            List<Change> changes = new List<Change>();
            using (SqliteDataReader r = Store.Query(c, string.Format("SELECT tableid, key, modtype, bitmask FROM ServerLog WHERE seq > {0} AND seq <= {1} AND (clientid IS NULL OR clientid <> {2}) ORDER BY seq", since, upto, clientId)))
            {
                while (r.Read())
                {
                    long tableId = Convert.ToInt64(r[0]);
                    string key = Convert.ToString(r[1]);
                    int mod = Convert.ToInt32(r[2]);
                    Change change = changes.FirstOrDefault(x => x.TableId == tableId && x.Key == key);
                    if (change == null)
                        changes.Add(change = new Change { TableId = tableId, Key = key, FirstInsert = mod == (int)ModificationType.Insert });
                    else if (mod == (int)ModificationType.Insert)
                        change.Reinserted = true;
                    change.Bits |= Convert.ToUInt64(r[3]);
                }
            }
            foreach (Change change in changes)
            {
                TableInfo t = tables.FirstOrDefault(x => x.Id == change.TableId);
                if (t == null || !Sent(t) || (t.Is("SyncClients") && change.Key != clientId.ToString()))
                    continue;
                using (SqliteDataReader row = Store.Query(c, "SELECT * FROM [" + t.Name + "] WHERE " + Where(t, change.Key)))
                {
                    if (!row.Read())
                    {
                        if (!change.FirstInsert)
                            Record(ModificationType.Delete, t, change.Key, 0, null);
                    }
                    else if (change.FirstInsert)
                        Record(ModificationType.Insert, t, change.Key, 0, row);
                    else
                    {
                        ulong bits = change.Reinserted ? t.Fields.Where(f => f.KeyOrder == 0).Aggregate(0UL, (b, f) => b | (1UL << f.Power)) : change.Bits;
                        if (bits != 0)
                            Record(ModificationType.Update, t, change.Key, bits, row);
                    }
                }
            }
        }

        /// <summary>One record as the client's ReceiveRecord reads it: modtype, length, table id, key, [bitmask], values.</summary>
        private void Record(ModificationType mod, TableInfo t, string key, ulong bits, SqliteDataReader row)
        {
            MemoryStream body = new MemoryStream();
            RawInteger.Serialize(body, t.Id);
            WireString.Serialize(body, key);
            if (mod == ModificationType.Update)
                ByteArray.Serialize(body, BitConverter.GetBytes(bits));
            if (mod != ModificationType.Delete)
            {
                Dictionary<byte, object> values = new Dictionary<byte, object>();
                foreach (FieldInfo f in t.Fields.Where(f => f.KeyOrder == 0).OrderBy(f => f.Power))
                    if (mod == ModificationType.Insert || (bits & (1UL << f.Power)) != 0)
                        values.Add(f.Power, row[f.Name]);
                Codec(t).Serialize(body, values);
            }
            output.WriteByte((byte)mod);
            RawInteger.Serialize(output, body.Length);
            body.WriteTo(output);
        }

        /// <summary>0x91: runs the SQL that SyncRemoteCalls holds for the call, its @parameters replaced by the values sent.</summary>
        private void RemoteCall()
        {
            int callId = RawInteger.StaticDeSerializer(input);
            int count = RawInteger.StaticDeSerializer(input);
            Dictionary<string, string> values = new Dictionary<string, string>();
            string command;
            using (SqliteConnection c = store.Open())
            {
                for (int i = 0; i < count; i++)
                {
                    string name = WireString.StaticDeSerializer(input);
                    object sqlType = Store.Scalar(c, "SELECT sqlType FROM SyncRemoteCallParameters WHERE [call] = " + callId + " AND [name] = " + Store.Quote(name));
                    if (sqlType == null)
                        throw new ProtocolException("Unknown parameter " + name + " of remote call " + callId);
                    IType value = DataTable.GetTypeFromCode((JDBC_Types)Convert.ToInt32(sqlType)).GetConstructor(new Type[] { }).Invoke(new object[] { }) as IType;
                    value.DeSerialize(input);
                    values[name] = value is LongByteArray && !value.IsNull ? "X'" + value.AsSQLValue.Substring(2) + "'" : value.AsSQLValue;
                }
                RawInteger.StaticDeSerializer(input);
                new Long(input);
                RawByte.StaticDeSerializer(input);
                command = Store.Scalar(c, "SELECT command FROM SyncRemoteCalls WHERE id = " + callId) as string;
            }
            if (command == null)
            {
                Error(6, "Unknown remote call " + callId);
                return;
            }
            foreach (KeyValuePair<string, string> value in values.OrderByDescending(v => v.Key.Length))
                command = command.Replace("@" + value.Key, value.Value);
            long handle = 0;
            try
            {
                lock (store.WriteLock)
                {
                    using (SqliteConnection c = store.Open())
                    {
                        Store.Execute(c, command);
                        Store.Execute(c, string.Format("INSERT INTO RemoteCallResults (callid, clientid, ready) VALUES ({0}, {1}, 1)", callId, clientId));
                        handle = Convert.ToInt64(Store.Scalar(c, "SELECT last_insert_rowid()"));
                    }
                }
            }
            catch (SqliteException ex)
            {
                Error(7, ex.Message);
                return;
            }
            output.WriteByte(0x91);
            RawInteger.Serialize(output, handle);
        }

        /// <summary>0x92: whether the result of a call of this client is ready.</summary>
        private void Poll()
        {
            int callId = RawInteger.StaticDeSerializer(input);
            int result = RawInteger.StaticDeSerializer(input);
            object ready;
            using (SqliteConnection c = store.Open())
                ready = Store.Scalar(c, string.Format("SELECT ready FROM RemoteCallResults WHERE id = {0} AND callid = {1} AND clientid = {2}", result, callId, clientId));
            if (ready == null)
            {
                Error(8, "Unknown remote call result " + result);
                return;
            }
            output.WriteByte(0x92);
            WireBoolean answer = new WireBoolean();
            answer.SetValue(ready);
            answer.Serialize(output);
        }
    }
}
