// Stand-in for the GeneXus runtime (GeneXus.Classes), written from this project's callers: the
// context with its web session and message list, the procedure base class and the helpers it uses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Http;
using GeneXus.Utils;

namespace GeneXus.Http
{
	public interface IGxSession
	{
		string Get( string key );
		void Set( string key, string value );
	}

	public class GxWebSession : IGxSession
	{
		private ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

		public string Get( string key )
		{
			return values.TryGetValue(key, out string value) ? value : "";
		}

		public void Set( string key, string value )
		{
			values[key] = value;
		}
	}
}

namespace GeneXus.Application
{
	public interface IGxContext
	{
		short Gx_err { get; set; }
		msglist GX_msglist { get; }
		List<IGxDataStore> DataStores { get; }
		IGxDataStore GetDataStore( string name );
		IGxSession GetSession( );
		string GetMessage( string id, string language );
		void CommitDataStores( string caller, IDataStoreProvider provider );
		void RollbackDataStores( string caller, IDataStoreProvider provider );
		void CloseConnections( );
		void SetSubmitInitialConfig( IGxContext caller );
		void SetDefaultTheme( string theme );
	}

	public class GxContext : IGxContext
	{
		private IGxSession session = new GxWebSession();

		public short Gx_err { get; set; }
		public msglist GX_msglist { get; } = new msglist();
		public List<IGxDataStore> DataStores { get; } = new List<IGxDataStore>();

		public IGxDataStore GetDataStore( string name )
		{
			return DataStores.Find(ds => string.Equals(ds.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public IGxSession GetSession( )
		{
			return session;
		}

		public string GetMessage( string id, string language )
		{
			// This stub gives a fixed English text for GXM_noupdate and gives the id itself for
			// every other id, whereas the GeneXus runtime looks the message up in its resources
			// for the language.
			return id == "GXM_noupdate" ? "The record already exists" : id;
		}

		public void CommitDataStores( string caller, IDataStoreProvider provider )
		{
			DataStores.ForEach(ds => ds.Commit());
		}

		public void RollbackDataStores( string caller, IDataStoreProvider provider )
		{
			DataStores.ForEach(ds => ds.Rollback());
		}

		public void CloseConnections( )
		{
			DataStores.ForEach(ds => ds.Close());
		}

		public void SetSubmitInitialConfig( IGxContext caller )
		{
			session = caller.GetSession();
		}

		public void SetDefaultTheme( string theme )
		{
		}
	}
}

namespace GeneXus.Procedure
{
	public abstract class GXProcedure
	{
		protected IGxContext context ;
		protected bool IsMain ;

		public msglist GX_msglist
		{
			get { return context.GX_msglist; }
		}

		public virtual void initialize( )
		{
		}

		public virtual void cleanup( )
		{
		}

		protected void exitApplication( )
		{
		}

		public static WaitCallback PropagateCulture( WaitCallback callback )
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo uiCulture = CultureInfo.CurrentUICulture;
			return state =>
			{
				CultureInfo.CurrentCulture = culture;
				CultureInfo.CurrentUICulture = uiCulture;
				callback(state);
			};
		}
	}
}

namespace GeneXus.Utils
{
	public class msglist : List<string>
	{
		public void addItem( string text )
		{
			Add(text);
		}
	}

	public static class GXUtil
	{
		public static void SaveToEventLog( string source, Exception e )
		{
			Console.Error.WriteLine(source + ": " + e);
		}
	}

	public static class StringUtil
	{
		/// <summary>Counts from 1; a start or length past the end gives what is there.</summary>
		public static string Substring( string s, int start, int length )
		{
			if ( s == null || start < 1 || start > s.Length || length < 1 )
				return "";
			return s.Substring(start - 1, Math.Min(length, s.Length - start + 1));
		}
	}

	public class GxSimpleCollection<T> : List<T>
	{
		/// <summary>
		/// The index is ignored here and the item is always appended, whereas in GeneXus a nonzero
		/// index inserts the item at that 1-based position.
		/// </summary>
		public void Add( T item, int index )
		{
			Add(item);
		}
	}

	/// <summary>A collection of SDT items, counted from 1, read from and written to JSON by the
	/// SDT's member names (property gxTpr_Usuario is key "Usuario").</summary>
	public class GXBaseCollection<T>
	{
		private IGxContext context ;
		private List<T> items = new List<T>();

		public GXBaseCollection( IGxContext context, string name, string nameSpace )
		{
			this.context = context;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public T Item( int index )
		{
			return items[index - 1];
		}

		/// <summary>
		/// As in GxSimpleCollection, the index is ignored and the item always goes to the end,
		/// unlike GeneXus, where a nonzero index inserts at that position.
		/// </summary>
		public void Add( T item, int index )
		{
			items.Add(item);
		}

		public bool FromJSonString( string json, msglist messages )
		{
			items.Clear();
			if ( string.IsNullOrEmpty(json) )
				return true;
			foreach ( JsonElement element in JsonDocument.Parse(json).RootElement.EnumerateArray() )
			{
				T item = (T)Activator.CreateInstance(typeof(T), context);
				foreach ( JsonProperty member in element.EnumerateObject() )
				{
					PropertyInfo property = typeof(T).GetProperty("gxTpr_" + member.Name);
					string text = member.Value.ValueKind == JsonValueKind.String ? member.Value.GetString() : member.Value.GetRawText();
					property?.SetValue(item, Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
				}
				items.Add(item);
			}
			return true;
		}

		public string ToJSonString( )
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			foreach ( T item in items )
			{
				Dictionary<string, object> members = new Dictionary<string, object>();
				foreach ( PropertyInfo property in typeof(T).GetProperties() )
					if ( property.Name.StartsWith("gxTpr_") )
						members[property.Name.Substring(6)] = property.GetValue(item);
				list.Add(members);
			}
			return JsonSerializer.Serialize(list);
		}
	}
}
