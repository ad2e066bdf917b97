// Stand-in for the commercial Devart SQLite driver (Devart.Data.SQLite), which NuGet does not
// serve. It holds only the members that CommonElements calls and hands the work on to
// Microsoft.Data.Sqlite.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Devart.Data.SQLite
{
	/// <summary>
	/// The locking mode of a connection
	/// </summary>
	public enum LockingMode { Normal }

	/// <summary>
	/// The auto vacuum mode of a database
	/// </summary>
	public enum AutoVacuumMode { Full }

	/// <summary>
	/// Builds the connection string. The settings are read back by SQLiteConnection.Open.
	/// </summary>
	public class SQLiteConnectionStringBuilder : DbConnectionStringBuilder
	{
		public string DataSource { set { this["Data Source"] = value; } }
		public bool FailIfMissing { set { this["FailIfMissing"] = value; } }
		public LockingMode Locking { set { this["Locking"] = value; } }
		public AutoVacuumMode AutoVacuum { set { this["AutoVacuum"] = value; } }
		public int ConnectionTimeout { set { this["Connection Timeout"] = value; } }
	}

	/// <summary>
	/// A connection to a database file. Every command runs inside the open transaction.
	/// </summary>
	public class SQLiteConnection
	{
		private readonly string ConnectionString;
		internal SqliteConnection Inner;
		internal SQLiteTransaction Transaction;

		public SQLiteConnection(string connection_string)
		{
			this.ConnectionString = connection_string;
		}

		/// <summary>
		/// Opens the file, creating it only when FailIfMissing is false, and applies the settings
		/// </summary>
		public void Open()
		{
			DbConnectionStringBuilder settings = new DbConnectionStringBuilder();
			settings.ConnectionString = ConnectionString;
			object value;
			SqliteConnectionStringBuilder inner = new SqliteConnectionStringBuilder();
			inner.DataSource = (string)settings["Data Source"];
			inner.Mode = settings.TryGetValue("FailIfMissing", out value) && !bool.Parse((string)value) ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite;
			if (settings.TryGetValue("Connection Timeout", out value))
				inner.DefaultTimeout = int.Parse((string)value);
			Inner = new SqliteConnection(inner.ConnectionString);
			Inner.Open();
			if (settings.TryGetValue("AutoVacuum", out value))
				CreateCommand("pragma auto_vacuum = " + value).ExecuteNonQuery();
			if (settings.TryGetValue("Locking", out value))
				CreateCommand("pragma locking_mode = " + value).ExecuteNonQuery();
		}

		public void Close()
		{
			Inner.Close();
		}

		public SQLiteTransaction BeginTransaction()
		{
			Transaction = new SQLiteTransaction(this, Inner.BeginTransaction());
			return Transaction;
		}

		public SQLiteCommand CreateCommand()
		{
			return new SQLiteCommand(this);
		}

		private SQLiteCommand CreateCommand(string text)
		{
			SQLiteCommand command = new SQLiteCommand(this);
			command.CommandText = text;
			return command;
		}
	}

	/// <summary>
	/// A transaction of a connection
	/// </summary>
	public class SQLiteTransaction
	{
		private readonly SQLiteConnection Connection;
		internal readonly SqliteTransaction Inner;

		internal SQLiteTransaction(SQLiteConnection connection, SqliteTransaction inner)
		{
			this.Connection = connection;
			this.Inner = inner;
		}

		public void Commit()
		{
			Inner.Commit();
			Connection.Transaction = null;
		}
	}

	/// <summary>
	/// A command. Parameters added without a prefix bind to :name, and null binds NULL.
	/// </summary>
	public class SQLiteCommand
	{
		private readonly SQLiteConnection Connection;
		private readonly SqliteCommand Inner;

		internal SQLiteCommand(SQLiteConnection connection)
		{
			this.Connection = connection;
			this.Inner = connection.Inner.CreateCommand();
			this.Parameters = new SQLiteParameterCollection(Inner);
		}

		public string CommandText { get { return Inner.CommandText; } set { Inner.CommandText = value; } }

		public SQLiteParameterCollection Parameters { get; private set; }

		/// <summary>
		/// The rowid of the row that the last ExecuteNonQuery inserted
		/// </summary>
		public long InsertID { get; private set; }

		public int ExecuteNonQuery()
		{
			Inner.Transaction = Connection.Transaction == null ? null : Connection.Transaction.Inner;
			int count = Inner.ExecuteNonQuery();
			InsertID = SQLitePCL.raw.sqlite3_last_insert_rowid(Connection.Inner.Handle);
			return count;
		}

		public SQLiteDataReader ExecuteReader()
		{
			Inner.Transaction = Connection.Transaction == null ? null : Connection.Transaction.Inner;
			return new SQLiteDataReader(Inner.ExecuteReader());
		}
	}

	/// <summary>
	/// The parameters of a command
	/// </summary>
	public class SQLiteParameterCollection
	{
		private readonly SqliteCommand Command;

		internal SQLiteParameterCollection(SqliteCommand command)
		{
			this.Command = command;
		}

		public void Add(string name, object value)
		{
			Command.Parameters.AddWithValue(name.StartsWith(":") ? name : ":" + name, value ?? DBNull.Value);
		}
	}

	/// <summary>
	/// Reads the rows of a query: integers as long, blobs as byte[] and NULL as DBNull
	/// </summary>
	public class SQLiteDataReader : IDisposable
	{
		private readonly SqliteDataReader Inner;

		internal SQLiteDataReader(SqliteDataReader inner)
		{
			this.Inner = inner;
		}

		public object this[int index] { get { return Inner.GetValue(index); } }

		public object this[string name] { get { return Inner.GetValue(Inner.GetOrdinal(name)); } }

		public bool Read()
		{
			return Inner.Read();
		}

		public long GetInt64(int index)
		{
			return Inner.GetInt64(index);
		}

		public void Dispose()
		{
			Inner.Dispose();
		}
	}
}
