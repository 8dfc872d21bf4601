// SQL Server stand-in. This is NOT SQL Server: SQL Server can't be had here, so this small TDS 7.4
// listener lets the MS SQL tool window (System.Data.SqlClient) run. It speaks PRELOGIN (no
// encryption), LOGIN7 (any login; the database names the PostgreSQL database, master when empty),
// SQL batches and RPC calls of stored procedures with NVARCHAR parameters, and hands each batch
// unchanged to PostgreSQL through Npgsql. The SQL Server catalogue that the tool window reads is
// made of views and functions in catalog.sql, in schema dbo; the search path puts public first, so
// that what a user creates lands in the database's own schema. Every column goes back as
// NVARCHAR(MAX).
// Usage: SqlServerStandIn [port (1433)] [Npgsql connection string]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

static class Program {
    static void Main(string[] args) {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        string pgConnectionString = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5433;Username=postgres";
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true) {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, pgConnectionString).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection and the PostgreSQL connection behind it.</summary>
class Session {
    const byte MSG_BATCH = 0x01, MSG_RPC = 0x03, MSG_REPLY = 0x04, MSG_ATTENTION = 0x06, MSG_LOGIN7 = 0x10, MSG_PRELOGIN = 0x12;
    const byte TOKEN_DONE = 0xFD, TOKEN_DONEPROC = 0xFE, TOKEN_DONEINPROC = 0xFF;
    const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
    const int PACKET_SIZE = 4096;
    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string pgConnectionString;
    NpgsqlConnection pg;
    MemoryStream reply;
    BinaryWriter w;

    public Session(TcpClient client, string pgConnectionString) {
        this.client = client;
        stream = client.GetStream();
        this.pgConnectionString = pgConnectionString;
    }

    public void Run() {
        try {
            byte type;
            byte[] data;
            while (ReadMessage(out type, out data)) {
                reply = new MemoryStream();
                w = new BinaryWriter(reply, Encoding.Unicode);
                switch (type) {
                    case MSG_PRELOGIN: PreLogin(); break;
                    case MSG_LOGIN7: Login(data); break;
                    case MSG_BATCH: Execute(Encoding.Unicode.GetString(data, AllHeadersLength(data), data.Length - AllHeadersLength(data)), null, false); break;
                    case MSG_RPC: Rpc(data); break;
                    case MSG_ATTENTION: Done(TOKEN_DONE, DONE_ATTN, 0); break;
                    default: Error("Unsupported message type " + type); Done(TOKEN_DONE, DONE_ERROR, 0); break;
                }
                Send(reply.ToArray());
            }
        } catch (IOException) {
        } finally {
            if (pg != null) pg.Dispose();
            client.Dispose();
        }
    }

    /// <summary>Reads one message, joining its packets up to the one marked end of message.</summary>
    bool ReadMessage(out byte type, out byte[] data) {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        data = null;
        while (true) {
            if (!ReadFull(header, 8)) return false;
            type = header[0];
            byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFull(payload, payload.Length)) return false;
            message.Write(payload, 0, payload.Length);
            // Status bit 0x01 ends the message; 0x08 and 0x10 (reset connection) need nothing here.
            if ((header[1] & 0x01) != 0) break;
        }
        data = message.ToArray();
        return true;
    }

    bool ReadFull(byte[] buffer, int count) {
        int read = 0;
        while (read < count) {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(byte[] data) {
        int offset = 0;
        byte packetId = 1;
        do {
            int length = Math.Min(PACKET_SIZE - 8, data.Length - offset);
            bool last = offset + length == data.Length;
            byte[] packet = new byte[length + 8];
            packet[0] = MSG_REPLY;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, length);
            stream.Write(packet, 0, packet.Length);
            offset += length;
        } while (offset < data.Length);
    }

    static int AllHeadersLength(byte[] data) {
        return (int)BitConverter.ToUInt32(data, 0);
    }

    /// <summary>Answers with the version and that encryption is not supported.</summary>
    void PreLogin() {
        w.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF });
        w.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 });
        w.Write((byte)0x02);
    }

    void Login(byte[] data) {
        int ibDatabase = BitConverter.ToUInt16(data, 68), cchDatabase = BitConverter.ToUInt16(data, 70);
        string database = cchDatabase == 0 ? "master" : Encoding.Unicode.GetString(data, ibDatabase, cchDatabase * 2);
        try {
            // The PostgreSQL credentials of the listener's connection string serve every session,
            // and the user name and password in LOGIN7 are never read; SQL Server checks them
            // against its logins.
            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(pgConnectionString) { Database = database, SearchPath = "public, dbo", Pooling = false }.ConnectionString);
            pg.Open();
        } catch (Exception ex) {
            Error("Cannot open database \"" + database + "\" requested by the login. " + ex.Message, 4060);
            Done(TOKEN_DONE, DONE_ERROR, 0);
            return;
        }
        EnvChange(1, BVarChar(database), BVarChar("master"));
        EnvChange(7, Concat(new[] { (byte)Collation.Length }, Collation), new byte[] { 0 });
        // LOGINACK: SQL interface, TDS 7.4, program name, version 15.0.2000.
        byte[] ack = Concat(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }, BVarChar("SQL Server stand-in"), new byte[] { 15, 0, 0x07, 0xD0 });
        w.Write((byte)0xAD);
        w.Write((ushort)ack.Length);
        w.Write(ack);
        // The packet size is always announced as 4096, and Send splits replies by it, whatever
        // size the client's LOGIN7 asked for; SQL Server uses the size the client requests.
        EnvChange(4, BVarChar(PACKET_SIZE.ToString()), BVarChar(PACKET_SIZE.ToString()));
        Done(TOKEN_DONE, 0, 0);
    }

    /// <summary>Runs procedure P with its NVARCHAR parameters as select * from dbo.P($1, ...).</summary>
    void Rpc(byte[] data) {
        int pos = AllHeadersLength(data);
        int nameLength = BitConverter.ToUInt16(data, pos);
        pos += 2;
        if (nameLength == 0xFFFF) {
            Error("Procedures by id are not supported");
            Done(TOKEN_DONEPROC, DONE_ERROR, 0);
            return;
        }
        string procedure = Encoding.Unicode.GetString(data, pos, nameLength * 2);
        pos += nameLength * 2 + 2;
        List<string> values = new List<string>();
        while (pos < data.Length) {
            pos += 1 + data[pos] * 2 + 1;
            byte type = data[pos++];
            if (type != 0xE7) {
                Error("Only NVARCHAR parameters are supported");
                Done(TOKEN_DONEPROC, DONE_ERROR, 0);
                return;
            }
            int maxLength = BitConverter.ToUInt16(data, pos);
            pos += 2 + Collation.Length;
            if (maxLength != 0xFFFF) {
                int length = BitConverter.ToUInt16(data, pos);
                pos += 2;
                values.Add(length == 0xFFFF ? null : Encoding.Unicode.GetString(data, pos, length));
                pos += length == 0xFFFF ? 0 : length;
            } else if (BitConverter.ToUInt64(data, pos) == ulong.MaxValue) {
                pos += 8;
                values.Add(null);
            } else {
                MemoryStream value = new MemoryStream();
                for (pos += 8; BitConverter.ToUInt32(data, pos) != 0; pos += 4 + (int)BitConverter.ToUInt32(data, pos))
                    value.Write(data, pos + 4, (int)BitConverter.ToUInt32(data, pos));
                pos += 4;
                values.Add(Encoding.Unicode.GetString(value.ToArray()));
            }
        }
        string arguments = string.Join(", ", values.Select((v, i) => "$" + (i + 1)));
        Execute("select * from dbo." + procedure + "(" + arguments + ")", values, true);
    }

    /// <summary>
    /// Runs the SQL on PostgreSQL and writes each result set, then DONE with the count; a failing
    /// statement goes back as an ERROR token.
    /// </summary>
    void Execute(string sql, List<string> parameters, bool inProcedure) {
        byte done = inProcedure ? TOKEN_DONEINPROC : TOKEN_DONE;
        try {
            using (NpgsqlCommand command = new NpgsqlCommand(sql, pg)) {
                foreach (string value in parameters ?? new List<string>())
                    command.Parameters.Add(new NpgsqlParameter { Value = (object)value ?? DBNull.Value });
                using (NpgsqlDataReader reader = command.ExecuteReader()) {
                    do {
                        if (reader.FieldCount > 0)
                            Done(done, DONE_MORE | DONE_COUNT, WriteResult(reader));
                    } while (reader.NextResult());
                    if (inProcedure) {
                        // The return status is always 0 here; SQL Server sends back the value the
                        // procedure returns.
                        w.Write((byte)0x79);
                        w.Write(0);
                        Done(TOKEN_DONEPROC, 0, 0);
                    } else {
                        Done(TOKEN_DONE, reader.RecordsAffected >= 0 ? DONE_COUNT : (ushort)0, Math.Max(reader.RecordsAffected, 0));
                    }
                }
            }
        } catch (Exception ex) when (!(ex is IOException)) {
            Error(ex is PostgresException pgEx ? pgEx.MessageText : ex.Message);
            Done(inProcedure ? TOKEN_DONEPROC : TOKEN_DONE, DONE_ERROR, 0);
        }
    }

    /// <summary>Writes COLMETADATA and the rows of the current result, every column as NVARCHAR(MAX).</summary>
    long WriteResult(NpgsqlDataReader reader) {
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++) {
            w.Write(0);
            w.Write((ushort)0x0001);
            w.Write((byte)0xE7);
            w.Write((ushort)0xFFFF);
            w.Write(Collation);
            w.Write(BVarChar(reader.GetName(i)));
        }
        long rows = 0;
        while (reader.Read()) {
            w.Write((byte)0xD1);
            for (int i = 0; i < reader.FieldCount; i++) {
                if (reader.IsDBNull(i)) {
                    w.Write(ulong.MaxValue);
                    continue;
                }
                byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                w.Write((ulong)value.Length);
                if (value.Length > 0) {
                    w.Write(value.Length);
                    w.Write(value);
                }
                w.Write(0);
            }
            rows++;
        }
        return rows;
    }

    void Done(byte token, ushort status, long count) {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write((ulong)count);
    }

    void Error(string message, int number = 50000) {
        byte[] body = Concat(BitConverter.GetBytes(number), new byte[] { 1, 16 }, BitConverter.GetBytes((ushort)message.Length),
            Encoding.Unicode.GetBytes(message), BVarChar("127.0.0.1"), BVarChar(""), BitConverter.GetBytes(1));
        w.Write((byte)0xAA);
        w.Write((ushort)body.Length);
        w.Write(body);
    }

    void EnvChange(byte type, byte[] newValue, byte[] oldValue) {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static byte[] BVarChar(string value) {
        return Concat(new[] { (byte)value.Length }, Encoding.Unicode.GetBytes(value));
    }

    static byte[] Concat(params byte[][] parts) {
        return parts.SelectMany(p => p).ToArray();
    }
}
