// Stand-in for the GeneXus runtime (GeneXus.Classes), written from this project's callers: data
// stores and cursors. The cursors' SQL Server text runs on PostgreSQL through Npgsql, with only
// what PostgreSQL can't read translated: [name] quoting and the WITH (UPDLOCK) hint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using Npgsql;

namespace GeneXus.Data
{
	public interface IGxDataStore
	{
		string Name { get; }
		SmartCacheProvider SmartCacheProvider { get; }
		NpgsqlTransaction Transaction( );
		void Commit( );
		void Rollback( );
		void Close( );
	}

	/// <summary>Connects on first use and runs its statements in one transaction until a commit.</summary>
	public class GxDataStore : IGxDataStore
	{
		private string connectionString ;
		private NpgsqlConnection connection ;
		private NpgsqlTransaction transaction ;

		public GxDataStore( string name, string connectionString )
		{
			Name = name;
			this.connectionString = connectionString;
		}

		public string Name { get; }
		public SmartCacheProvider SmartCacheProvider { get; } = new SmartCacheProvider();

		public NpgsqlTransaction Transaction( )
		{
			if ( connection == null )
			{
				connection = new NpgsqlConnection(connectionString);
				connection.Open();
			}
			return transaction ??= connection.BeginTransaction();
		}

		public void Commit( )
		{
			transaction?.Commit();
			transaction = null;
		}

		public void Rollback( )
		{
			transaction?.Rollback();
			transaction = null;
		}

		public void Close( )
		{
			Rollback();
			connection?.Close();
			connection = null;
		}
	}

	/// <summary>There is no cache: nothing is to be marked as updated.</summary>
	public class SmartCacheProvider
	{
		public void SetUpdated( string table )
		{
		}
	}

	public static class DataStoreUtil
	{
		/// <summary>Each store's connection string is the setting GX_CONNECTION_NAME (NAME in capitals).</summary>
		public static void LoadDataStores( IGxContext context )
		{
			foreach ( string name in new[] { "Default", "AFPrivado" } )
				context.DataStores.Add(new GxDataStore(name, Environment.GetEnvironmentVariable("GX_CONNECTION_" + name.ToUpperInvariant())));
		}
	}
}

namespace GeneXus.Data.NTier.ADO
{
	public class GxSqlServer
	{
		public string Constant( object value )
		{
			return "'" + value.ToString().Replace("'", "''") + "'";
		}
	}

	public class GxDbmsUtils
	{
		private GxSqlServer dbms ;

		public GxDbmsUtils( GxSqlServer dbms )
		{
			this.dbms = dbms;
		}

		public string ValueList( IEnumerable list, string prefix, string postfix )
		{
			List<string> values = list.Cast<object>().Select(dbms.Constant).ToList();
			return values.Count == 0 ? " 1=0 " : prefix + string.Join(", ", values) + postfix;
		}
	}
}

namespace GeneXus.Data.NTier
{
	[Flags]
	public enum GxErrorMask
	{
		GX_NOMASK = 0,
		GX_MASKLOOPLOCK = 1
	}

	public static class GxCacheFrequency
	{
		public const int OFF = 0;
		public const int ALMOST_NEVER = 1;
	}

	public interface IFieldGetter
	{
		string getVarchar( int column );
		long getLong( int column );
		bool wasNull( int column );
	}

	public interface IFieldSetter
	{
		void SetParameter( int index, object value );
		void setNull( int index, SqlDbType type );
	}

	public interface IDataStoreHelper
	{
		ICursor[] getCursors( );
		void getResults( int cursor, IFieldGetter rslt, Object[] buf );
		void setParameters( int cursor, IFieldSetter stmt, Object[] parms );
		Object[] getDynamicStatement( int cursor, IGxContext context, Object[] dynConstraints );
	}

	public abstract class DataStoreHelperBase
	{
		/// <summary>Gives the text of a dynamic cursor and the flags that go before its parameters.</summary>
		public virtual Object[] getDynamicStatement( int cursor, IGxContext context, Object[] dynConstraints )
		{
			throw new InvalidOperationException("Cursor " + cursor + " has no dynamic statement");
		}
	}

	public class CursorDef
	{
		public CursorDef( string name, string statement, GxErrorMask errorMask, Object[] parameters )
		{
			Name = name;
			Statement = statement;
			Parameters = parameters;
		}

		public CursorDef( string name, string statement, GxErrorMask errorMask, Object[] parameters, int blockSize ) : this(name, statement, errorMask, parameters)
		{
		}

		public CursorDef( string name, string statement, bool dynamicStatement, GxErrorMask errorMask, bool hold, IDataStoreHelper helper, Object[] parameters, int blockSize, int cacheFrequency, bool cached, bool forFirst ) : this(name, statement, errorMask, parameters)
		{
		}

		public string Name { get; }
		public string Statement { get; }
		/// <summary>One entry a parameter: its name, type, size and scale.</summary>
		public Object[] Parameters { get; }
	}

	public interface ICursor
	{
		CursorDef Def { get; }
		/// <summary>Runs the command and gives the status: 0 for a row or a change, 101 for none.</summary>
		int execute( NpgsqlCommand command );
		int readNext( );
		object[] Row { get; }
	}

	public class UpdateCursor : ICursor
	{
		public UpdateCursor( CursorDef def )
		{
			Def = def;
		}

		public CursorDef Def { get; }
		public object[] Row => null;

		public virtual int execute( NpgsqlCommand command )
		{
			return command.ExecuteNonQuery() > 0 ? 0 : 101;
		}

		public int readNext( )
		{
			return 101;
		}
	}

	/// <summary>Calls the stored procedure named by the statement.</summary>
	public class CallCursor : UpdateCursor
	{
		public CallCursor( CursorDef def ) : base(def)
		{
		}

		public override int execute( NpgsqlCommand command )
		{
			command.CommandText = "CALL " + command.CommandText + "(" + string.Join(", ", Def.Parameters.Select(p => ((Object[])p)[0])) + ")";
			command.ExecuteNonQuery();
			return 0;
		}
	}

	/// <summary>Reads all its rows at once, so that other statements can run on the connection
	/// while it is walked.</summary>
	public class ForEachCursor : ICursor
	{
		private List<object[]> rows = new List<object[]>();
		private int position ;

		public ForEachCursor( CursorDef def )
		{
			Def = def;
		}

		public CursorDef Def { get; }
		public object[] Row => rows[position];

		public int execute( NpgsqlCommand command )
		{
			rows.Clear();
			position = 0;
			using ( NpgsqlDataReader reader = command.ExecuteReader() )
			{
				while ( reader.Read() )
				{
					object[] row = new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row);
				}
			}
			return rows.Count > 0 ? 0 : 101;
		}

		public int readNext( )
		{
			position++;
			return position < rows.Count ? 0 : 101;
		}
	}

	public interface IDataStoreProvider
	{
		void execute( int cursor );
		void execute( int cursor, Object[] parms );
		void readNext( int cursor );
		int getStatus( int cursor );
		void close( int cursor );
		void dynParam( int cursor, Object[] parms );
	}

	/// <summary>Runs a helper's cursors on the context's "Default" store. Status: 0 while a row is
	/// there, 101 at the end or when an update touched no row, 1 when an insert hits a duplicate
	/// key. A savepoint around each statement keeps what ran before a failing one.</summary>
	public class DataStoreProvider : IDataStoreProvider
	{
		private IGxContext context ;
		private IDataStoreHelper helper ;
		private Object[][] buffers ;
		private ICursor[] cursors ;
		private int[] status ;
		private Object[][] constraints ;

		public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
		{
			this.context = context;
			this.helper = helper;
			this.buffers = buffers;
			cursors = helper.getCursors();
			status = new int[cursors.Length];
			constraints = new Object[cursors.Length][];
		}

		public void dynParam( int cursor, Object[] parms )
		{
			constraints[cursor] = (Object[])parms[0];
		}

		public void execute( int cursor )
		{
			execute(cursor, new Object[0]);
		}

		public void execute( int cursor, Object[] parms )
		{
			ICursor current = cursors[cursor];
			string statement = current.Def.Statement;
			if ( statement == "scmdbuf" )
			{
				Object[] dynamic = helper.getDynamicStatement(cursor, context, constraints[cursor]);
				statement = (string)dynamic[0];
				parms = ((short[])dynamic[1]).Cast<Object>().Concat(parms).ToArray();
			}
			NpgsqlTransaction transaction = context.GetDataStore("Default").Transaction();
			using NpgsqlCommand command = new NpgsqlCommand(Translate(statement), transaction.Connection, transaction);
			helper.setParameters(cursor, new FieldSetter(command, current.Def.Parameters), parms);
			transaction.Save("gx_statement");
			try
			{
				status[cursor] = current.execute(command);
				transaction.Release("gx_statement");
			}
			catch ( PostgresException e )
			{
				transaction.Rollback("gx_statement");
				if ( e.SqlState != PostgresErrorCodes.UniqueViolation )
					throw;
				status[cursor] = 1;
			}
			ReadRow(cursor);
		}

		public void readNext( int cursor )
		{
			status[cursor] = cursors[cursor].readNext();
			ReadRow(cursor);
		}

		public int getStatus( int cursor )
		{
			return status[cursor];
		}

		public void close( int cursor )
		{
		}

		private void ReadRow( int cursor )
		{
			if ( status[cursor] == 0 && cursors[cursor].Row != null )
				helper.getResults(cursor, new FieldGetter(cursors[cursor].Row), buffers[cursor]);
		}

		/// <summary>[name] becomes name, outside quoted constants; WITH (UPDLOCK) becomes FOR UPDATE.</summary>
		private static string Translate( string sql )
		{
			sql = Regex.Replace(sql, @"'(?:[^']|'')*'|\[(\w+)\]", m => m.Groups[1].Success ? m.Groups[1].Value : m.Value);
			return sql.Contains(" WITH (UPDLOCK)") ? sql.Replace(" WITH (UPDLOCK)", "") + " FOR UPDATE" : sql;
		}

		private class FieldSetter : IFieldSetter
		{
			private NpgsqlCommand command ;
			private Object[] parameters ;

			public FieldSetter( NpgsqlCommand command, Object[] parameters )
			{
				this.command = command;
				this.parameters = parameters;
			}

			public void SetParameter( int index, object value )
			{
				command.Parameters.AddWithValue(((string)((Object[])parameters[index - 1])[0]).TrimStart('@'), value);
			}

			public void setNull( int index, SqlDbType type )
			{
				SetParameter(index, DBNull.Value);
			}
		}

		private class FieldGetter : IFieldGetter
		{
			private object[] row ;

			public FieldGetter( object[] row )
			{
				this.row = row;
			}

			public string getVarchar( int column )
			{
				return wasNull(column) ? "" : Convert.ToString(row[column - 1]);
			}

			public long getLong( int column )
			{
				return wasNull(column) ? 0 : Convert.ToInt64(row[column - 1]);
			}

			public bool wasNull( int column )
			{
				return row[column - 1] is DBNull;
			}
		}
	}
}
