/*
 * Builds the list of selectable users from the rows of OrgCUsuario whose OrgEstado is 'A', ordered
 * by OrgCUseCod. executePrivate walks those rows through the single cursor P003J2. For each row it
 * derives initials from the first character of A388OrgCUseNom and of A385OrgCUseApePat, and adds a
 * Sdtsdt_act_usuario item with code, full name, email, an HTML badge and nuevo set to 0. The
 * collection reaches the caller through execute's out parameter or executeUdp. The nested
 * __default helper holds the query and maps its six columns into the one-element buffers that
 * initialize registers with the cursor.
 */
using System;
using GeneXus;
using GeneXus.Procedure;
using GeneXus.Utils;
using GeneXus.Resources;
using GeneXus.Application;
using GeneXus.Metadata;
using GeneXus.Data;
using GeneXus.Data.NTier;
namespace GeneXus.Programs
{
	/// <summary>
	/// Returns a collection, and it writes nothing to the database.
	/// </summary>
	public class prc_act_lista_por_seleccionar : GXProcedure
	{
		/// <summary>
		/// Standalone use: it creates and owns its context, so cleanup closes the connections.
		/// </summary>
		public prc_act_lista_por_seleccionar( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			dsAFPrivado = context.GetDataStore("AFPrivado");
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("TemaAdminLTE");
		}

		/// <summary>
		/// Runs inside the caller's context and leaves its connections open.
		/// </summary>
		public prc_act_lista_por_seleccionar( IGxContext context )
		{
			this.context = context;
			IsMain = false;
			dsAFPrivado = context.GetDataStore("AFPrivado");
			dsDefault = context.GetDataStore("Default");
		}

		public void release( )
		{
		}


		/// <summary>
		/// A new empty collection is made on each call, so results from earlier calls never
		/// accumulate.
		/// </summary>
		public void execute( out GXBaseCollection<Sdtsdt_act_usuario> aP0_sdt_act_usuario )
		{
			this.AV8sdt_act_usuario = new GXBaseCollection<Sdtsdt_act_usuario>(context,"sdt_act_usuario", "Intranetu8") ;
			initialize();
			executePrivate();
			aP0_sdt_act_usuario=this.AV8sdt_act_usuario;
		}

		/// <summary>
		/// Same as execute, but it returns the collection directly.
		/// </summary>
		public GXBaseCollection<Sdtsdt_act_usuario> executeUdp( )
		{
			execute(out aP0_sdt_act_usuario);
			return AV8sdt_act_usuario;
		}

		/// <summary>
		/// The list is filled on a pool thread in a separate instance. The out value is this
		/// instance's own collection, read right after queuing.
		/// </summary>
		public void executeSubmit( out GXBaseCollection<Sdtsdt_act_usuario> aP0_sdt_act_usuario )
		{
			prc_act_lista_por_seleccionar objprc_act_lista_por_seleccionar;
			objprc_act_lista_por_seleccionar = new prc_act_lista_por_seleccionar();
			objprc_act_lista_por_seleccionar.AV8sdt_act_usuario = new GXBaseCollection<Sdtsdt_act_usuario>(context, "sdt_act_usuario", "Intranetu8") ;
			objprc_act_lista_por_seleccionar.context.SetSubmitInitialConfig(context);
			objprc_act_lista_por_seleccionar.initialize();
			System.Threading.ThreadPool.QueueUserWorkItem(GeneXus.Procedure.GXProcedure.PropagateCulture(new System.Threading.WaitCallback( executePrivateCatch )), objprc_act_lista_por_seleccionar);
			aP0_sdt_act_usuario=this.AV8sdt_act_usuario;
		}

		private void executePrivateCatch( object stateInfo )
		{
			try
			{
				((prc_act_lista_por_seleccionar)stateInfo).executePrivate();
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
				throw;
			}
		}

		void executePrivate( )
		{
			/* Using cursor P003J2 */
			pr_default.execute(0);
			// Status 101 marks the end of the result set, and readNext at the bottom moves to the
			// next row.
			while ( (pr_default.getStatus(0) != 101) )
			{
				A390OrgEstado = P003J2_A390OrgEstado[0];
				n390OrgEstado = P003J2_n390OrgEstado[0];
				A43OrgCUseCod = P003J2_A43OrgCUseCod[0];
				A383OrgCNomC = P003J2_A383OrgCNomC[0];
				n383OrgCNomC = P003J2_n383OrgCNomC[0];
				A386OrgCUseEmail = P003J2_A386OrgCUseEmail[0];
				n386OrgCUseEmail = P003J2_n386OrgCUseEmail[0];
				A385OrgCUseApePat = P003J2_A385OrgCUseApePat[0];
				n385OrgCUseApePat = P003J2_n385OrgCUseApePat[0];
				A388OrgCUseNom = P003J2_A388OrgCUseNom[0];
				n388OrgCUseNom = P003J2_n388OrgCUseNom[0];
				A390OrgEstado = P003J2_A390OrgEstado[0];
				n390OrgEstado = P003J2_n390OrgEstado[0];
				A386OrgCUseEmail = P003J2_A386OrgCUseEmail[0];
				n386OrgCUseEmail = P003J2_n386OrgCUseEmail[0];
				A385OrgCUseApePat = P003J2_A385OrgCUseApePat[0];
				n385OrgCUseApePat = P003J2_n385OrgCUseApePat[0];
				A388OrgCUseNom = P003J2_A388OrgCUseNom[0];
				n388OrgCUseNom = P003J2_n388OrgCUseNom[0];

				// Substring is 1-based. A388OrgCUseNom "Ana" and A385OrgCUseApePat "Rojas" give
				// "AR".
				A387OrgCUseIniciales = StringUtil.Substring( A388OrgCUseNom, 1, 1) + StringUtil.Substring( A385OrgCUseApePat, 1, 1);
				AV10sdt_act_usuario_item = new Sdtsdt_act_usuario(context);
				AV10sdt_act_usuario_item.gxTpr_Usuario = A43OrgCUseCod;
				AV10sdt_act_usuario_item.gxTpr_Usuario_nombre = A383OrgCNomC;
				AV10sdt_act_usuario_item.gxTpr_Usuario_email = A386OrgCUseEmail;
				// The badge shows the initials, and the full name appears as its tooltip. Both are
				// HTML-encoded, so quotes and angle brackets in them show as text on the page.
				AV10sdt_act_usuario_item.gxTpr_Usuario_html = "<div class=\"css_act_miembro\" title=\"" + System.Net.WebUtility.HtmlEncode( A383OrgCNomC) + "\">" + System.Net.WebUtility.HtmlEncode( A387OrgCUseIniciales) + "</div>";
				// Every item built from this query carries nuevo 0.
				AV10sdt_act_usuario_item.gxTpr_Usuario_nuevo = 0;
				AV8sdt_act_usuario.Add(AV10sdt_act_usuario_item, 0);
				pr_default.readNext(0);
			}
			// The cursor is closed before cleanup, which may close the connections when this
			// procedure owns them.
			pr_default.close(0);
			cleanup();
		}

		/// <summary>
		/// Unlike the save procedure, there is no commit or rollback here, because the cursor only
		/// reads.
		/// </summary>
		public override void cleanup( )
		{
			CloseOpenCursors();
			if ( IsMain )
			{
				context.CloseConnections();
			}
			exitApplication();
		}

		protected void CloseOpenCursors( )
		{
		}

		/// <summary>
		/// The P003J2 arrays must exist before pr_default is built, because their order in the
		/// registration is the buf index order in getResults, from 0 to 10.
		/// </summary>
		public override void initialize( )
		{
			scmdbuf = "";
			P003J2_A390OrgEstado = new string[] {""} ;
			P003J2_n390OrgEstado = new bool[] {false} ;
			P003J2_A43OrgCUseCod = new string[] {""} ;
			P003J2_A383OrgCNomC = new string[] {""} ;
			P003J2_n383OrgCNomC = new bool[] {false} ;
			P003J2_A386OrgCUseEmail = new string[] {""} ;
			P003J2_n386OrgCUseEmail = new bool[] {false} ;
			P003J2_A385OrgCUseApePat = new string[] {""} ;
			P003J2_n385OrgCUseApePat = new bool[] {false} ;
			P003J2_A388OrgCUseNom = new string[] {""} ;
			P003J2_n388OrgCUseNom = new bool[] {false} ;
			A390OrgEstado = "";
			A43OrgCUseCod = "";
			A383OrgCNomC = "";
			A386OrgCUseEmail = "";
			A385OrgCUseApePat = "";
			A388OrgCUseNom = "";
			A387OrgCUseIniciales = "";
			AV10sdt_act_usuario_item = new Sdtsdt_act_usuario(context);
			pr_default = new DataStoreProvider(context, new prc_act_lista_por_seleccionar__default(),
				new Object[][] {
					new Object[] {
					P003J2_A390OrgEstado, P003J2_n390OrgEstado, P003J2_A43OrgCUseCod, P003J2_A383OrgCNomC, P003J2_n383OrgCNomC, P003J2_A386OrgCUseEmail, P003J2_n386OrgCUseEmail, P003J2_A385OrgCUseApePat, P003J2_n385OrgCUseApePat, P003J2_A388OrgCUseNom,
				P003J2_n388OrgCUseNom
				}
			}
			);
			/* GeneXus formulas. */
			context.Gx_err = 0;
		}

		/* Stand alone variables */
		private string scmdbuf ;
		private string A390OrgEstado ;
		private string A386OrgCUseEmail ;
		private string A385OrgCUseApePat ;
		private string A388OrgCUseNom ;
		private bool n390OrgEstado ;
		private bool n383OrgCNomC ;
		private bool n386OrgCUseEmail ;
		private bool n385OrgCUseApePat ;
		private bool n388OrgCUseNom ;
		private string A43OrgCUseCod ;
		private string A383OrgCNomC ;
		private string A387OrgCUseIniciales ;
		private IGxDataStore dsAFPrivado ;
		private IGxDataStore dsDefault ;
		private IDataStoreProvider pr_default ;
		private string[] P003J2_A390OrgEstado ;
		private bool[] P003J2_n390OrgEstado ;
		private string[] P003J2_A43OrgCUseCod ;
		private string[] P003J2_A383OrgCNomC ;
		private bool[] P003J2_n383OrgCNomC ;
		private string[] P003J2_A386OrgCUseEmail ;
		private bool[] P003J2_n386OrgCUseEmail ;
		private string[] P003J2_A385OrgCUseApePat ;
		private bool[] P003J2_n385OrgCUseApePat ;
		private string[] P003J2_A388OrgCUseNom ;
		private bool[] P003J2_n388OrgCUseNom ;
		private GXBaseCollection<Sdtsdt_act_usuario> aP0_sdt_act_usuario ;
		private GXBaseCollection<Sdtsdt_act_usuario> AV8sdt_act_usuario ;
		private Sdtsdt_act_usuario AV10sdt_act_usuario_item ;
	}

	public class prc_act_lista_por_seleccionar__default : DataStoreHelperBase, IDataStoreHelper
	{
		/// <summary>
		/// One read cursor at index 0, matching pr_default.execute(0) in executePrivate.
		/// </summary>
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new ICursor[] {
				new ForEachCursor(def[0])
			};
		}

		private static CursorDef[] def;

		/// <summary>
		/// P003J2 filters on OrgEstado = 'A' in the SQL itself and takes no parameters.
		/// </summary>
		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				Object[] prmP003J2;
				 prmP003J2 = new Object[] {
				} ;
				def= new CursorDef[] {
					new CursorDef("P003J2", "SELECT [OrgEstado], [OrgCUseCod], [OrgCNomC], [OrgCUseEmail], [OrgCUseApePat], [OrgCUseNom] FROM [OrgCUsuario] WHERE [OrgEstado] = 'A' ORDER BY [OrgCUseCod]", false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this, prmP003J2,100, GxCacheFrequency.OFF ,false,false )
				} ;
			}
		}

		/// <summary>
		/// Columns 1 to 6 map to even and odd buffer slots: each value is followed by its NULL
		/// flag. OrgCUseCod goes to buf[2] and has no flag.
		/// </summary>
		public void getResults( int cursor ,
								IFieldGetter rslt ,
								Object[] buf )
		{
			switch ( cursor )
			{
					case 0 :
					((string[]) buf[0])[0] = rslt.getVarchar(1) ;
					((bool[]) buf[1])[0] = rslt.wasNull(1);
					((string[]) buf[2])[0] = rslt.getVarchar(2) ;
					((string[]) buf[3])[0] = rslt.getVarchar(3) ;
					((bool[]) buf[4])[0] = rslt.wasNull(3);
					((string[]) buf[5])[0] = rslt.getVarchar(4) ;
					((bool[]) buf[6])[0] = rslt.wasNull(4);
					((string[]) buf[7])[0] = rslt.getVarchar(5) ;
					((bool[]) buf[8])[0] = rslt.wasNull(5);
					((string[]) buf[9])[0] = rslt.getVarchar(6) ;
					((bool[]) buf[10])[0] = rslt.wasNull(6);
					return;
			}
		}

		/// <summary>
		/// Empty, because P003J2 takes no parameters.
		/// </summary>
		public void setParameters( int cursor ,
									IFieldSetter stmt ,
									Object[] parms )
		{
		}

	}

}
