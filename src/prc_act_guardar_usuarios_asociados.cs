/*
 * Synchronizes the user rows of one board in table TBCNFTAB40 with a user list held in the web
 * session under "ses_sdt_act_usuario". executePrivate deserializes that list and, for each user,
 * first runs an update that sets the row's state to 'A'; when that update reports no row, it
 * inserts a new row with state 'A'. Every selected code is gathered into a collection that the
 * dynamic cursor P003G4 turns into a NOT IN filter, and the board's other rows are marked 'E'. A
 * stored procedure runs and the work is committed only when something changed, while any exception
 * rolls back and sets the error code to 1. The nested __default helper holds the SQL and parameter
 * binding for the five cursors, which executePrivate addresses by index.
 */
using System;
using System.Data;
using GeneXus;
using GeneXus.Procedure;
using GeneXus.Utils;
using GeneXus.Resources;
using GeneXus.Application;
using GeneXus.Metadata;
using GeneXus.Http;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
namespace GeneXus.Programs
{
	/// <summary>
	/// Callers pass the board id and get back 0 on success or 1 when executePrivate caught an
	/// exception.
	/// </summary>
	public class prc_act_guardar_usuarios_asociados : GXProcedure
	{
		public prc_act_guardar_usuarios_asociados( )
		{
			// Standalone use: it builds its own context and loads the data stores, and IsMain true
			// makes cleanup close the connections afterwards.
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			dsAFPrivado = context.GetDataStore("AFPrivado");
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("TemaAdminLTE");
		}

		/// <summary>
		/// Shares the caller's context, and IsMain false leaves the caller's connections open in
		/// cleanup.
		/// </summary>
		public prc_act_guardar_usuarios_asociados( IGxContext context )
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
		/// The error code is reset to 0 before initialize. initialize must run before
		/// executePrivate because it creates the providers, buffers and collections that
		/// executePrivate uses.
		/// </summary>
		public void execute( long aP0_TABL_ID ,
							out int aP1_coderror )
		{
			this.AV9TABL_ID = aP0_TABL_ID;
			this.AV13coderror = 0 ;
			initialize();
			executePrivate();
			aP1_coderror=this.AV13coderror;
		}

		/// <summary>
		/// Runs execute and returns the error code, for callers that want a return value instead of
		/// an out parameter.
		/// </summary>
		public int executeUdp( long aP0_TABL_ID )
		{
			execute(aP0_TABL_ID, out aP1_coderror);
			return AV13coderror ;
		}

		/// <summary>
		/// Builds a fresh instance whose context takes its settings from this one, then queues that
		/// instance's executePrivate on a thread pool thread. The out value is read from this
		/// instance right after queuing.
		/// </summary>
		public void executeSubmit( long aP0_TABL_ID ,
								  out int aP1_coderror )
		{
			prc_act_guardar_usuarios_asociados objprc_act_guardar_usuarios_asociados;
			objprc_act_guardar_usuarios_asociados = new prc_act_guardar_usuarios_asociados();
			objprc_act_guardar_usuarios_asociados.AV9TABL_ID = aP0_TABL_ID;
			objprc_act_guardar_usuarios_asociados.AV13coderror = 0 ;
			objprc_act_guardar_usuarios_asociados.context.SetSubmitInitialConfig(context);
			objprc_act_guardar_usuarios_asociados.initialize();
			System.Threading.ThreadPool.QueueUserWorkItem(GeneXus.Procedure.GXProcedure.PropagateCulture(new System.Threading.WaitCallback( executePrivateCatch )), objprc_act_guardar_usuarios_asociados);
			aP1_coderror=this.AV13coderror;
		}

		/// <summary>
		/// Runs on the pool thread, where stateInfo is the queued instance. A failure is written to
		/// the event log under "Design" and then rethrown.
		/// </summary>
		private void executePrivateCatch( object stateInfo )
		{
			try
			{
				((prc_act_guardar_usuarios_asociados)stateInfo).executePrivate();
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
				throw;
			}
		}

		void executePrivate( )
		{
			try
			{
				// Change flag: set to 1 by any insert or removal, and it decides between
				// committing and reporting that nothing changed.
				AV15c = 0;
				AV8sdt_act_usuario.FromJSonString(AV10Websession.Get("ses_sdt_act_usuario"), null);
				AV19GXV1 = 1;
				// GeneXus collections are 1-based, so the index runs from 1 to Count inclusive. A
				// list of three users gives the passes 1, 2 and 3.
				while ( AV19GXV1 <= AV8sdt_act_usuario.Count )
				{
					AV11sdt_act_usuario_item = AV8sdt_act_usuario.Item(AV19GXV1);
					// The code is collected before the existence check, so every selected user,
					// whether already present or new, is kept out of the removal query.
					AV12Col_UseCod.Add(AV11sdt_act_usuario_item.gxTpr_Usuario, 0);
					AV20GXLvl6 = 0;
					/* Using cursor P003G2 */
					pr_default.execute(0, new Object[] {AV9TABL_ID, AV11sdt_act_usuario_item.gxTpr_Usuario});
					// Status 101 from the update is taken as no matching row. Any other status
					// marks the user as present, and no insert follows.
					if ( (pr_default.getStatus(0) != 101) )
					{
						AV20GXLvl6 = 1;
					}
					pr_default.close(0);
					// Marks TBCNFTAB40 as changed in the data store's smart cache after each
					// write, so cached reads of that table are refreshed.
					dsDefault.SmartCacheProvider.SetUpdated("TBCNFTAB40") ;
					if ( AV20GXLvl6 == 0 )
					{
						// New row for this board and user with state 'A'. A false null flag makes
						// P003G3 write the state rather than NULL, and the name and initials
						// columns are inserted as empty strings.
						A71TABL_ID = AV9TABL_ID;
						A81TABL_PERM_USUARIO = AV11sdt_act_usuario_item.gxTpr_Usuario;
						A82TABL_PERM_EST = "A";
						n82TABL_PERM_EST = false;
						/* Using cursor P003G3 */
						pr_default.execute(1, new Object[] {A71TABL_ID, A81TABL_PERM_USUARIO, n82TABL_PERM_EST, A82TABL_PERM_EST});
						pr_default.close(1);
						dsDefault.SmartCacheProvider.SetUpdated("TBCNFTAB40") ;
						// Status 1 from the insert sets Gx_err and the GXM_noupdate message. The
						// loop still goes on, sets the change flag and adds the success message.
						if ( (pr_default.getStatus(1) == 1) )
						{
							context.Gx_err = 1;
							Gx_emsg = context.GetMessage( "GXM_noupdate", "");
						}
						else
						{
							context.Gx_err = 0;
							Gx_emsg = "";
						}
						AV15c = 1;
						// The display name is HTML-encoded, so markup characters in it show as
						// text in the message list.
						GX_msglist.addItem("Se ha adicinado a <B>" + System.Net.WebUtility.HtmlEncode( AV11sdt_act_usuario_item.gxTpr_Usuario_nombre) + "</B> a la lista [[success]]");
					}
					AV19GXV1 = AV19GXV1+1;
				}
				// Hands cursor 2 the values that conditional_P003G4 needs, above all
				// AV12Col_UseCod, which becomes its NOT IN list.
				pr_default.dynParam(2, new Object[]{ new Object[]{
													 A81TABL_PERM_USUARIO ,
													 AV12Col_UseCod ,
													 AV9TABL_ID ,
													 A71TABL_ID } ,
													 new int[]{
													 7, 4, 4
													 }
				});
				/* Using cursor P003G4 */
				pr_default.execute(2, new Object[] {AV9TABL_ID});
				// Every row of this board whose user was not in the selection is marked 'E' and
				// reported as removed. Rows already marked 'E' match too and are skipped.
				while ( (pr_default.getStatus(2) != 101) )
				{
					// The cursor's getResults writes each row into the one-element P003G4 buffers,
					// and they are copied into the row attributes here.
					A81TABL_PERM_USUARIO = P003G4_A81TABL_PERM_USUARIO[0];
					A71TABL_ID = P003G4_A71TABL_ID[0];
					A567TABL_PERM_NOMCOM = P003G4_A567TABL_PERM_NOMCOM[0];
					A82TABL_PERM_EST = P003G4_A82TABL_PERM_EST[0];
					n82TABL_PERM_EST = P003G4_n82TABL_PERM_EST[0];
					if ( A82TABL_PERM_EST != "E" )
					{
						AV15c = 1;
						GX_msglist.addItem("Se ha eliminado a <B>" + System.Net.WebUtility.HtmlEncode( A567TABL_PERM_NOMCOM) + "</B> de la lista [[warning]]");
						// P003G5 rewrites only the state, keyed by board id and user code, on the
						// row the cursor is positioned on.
						A82TABL_PERM_EST = "E";
						n82TABL_PERM_EST = false;
						/* Using cursor P003G5 */
						pr_default.execute(3, new Object[] {n82TABL_PERM_EST, A82TABL_PERM_EST, A71TABL_ID, A81TABL_PERM_USUARIO});
						pr_default.close(3);
						dsDefault.SmartCacheProvider.SetUpdated("TBCNFTAB40") ;
					}
					pr_default.readNext(2);
				}
				pr_default.close(2);
				// Reached only when no exception was thrown, so the code stays 0 on this path.
				AV13coderror = 0;
				// Only when something changed does usp_completar_datos run through cursor 4,
				// followed by a commit.
				if ( AV15c == 1 )
				{
					/* Using cursor P003G6 */
					pr_default.execute(4);
					pr_default.close(4);
					context.CommitDataStores( "prc_act_guardar_usuarios_asociados",pr_default);
				}
				else
				{
					GX_msglist.addItem("No se realizaron cambios [[warning]]");
				}
			}
			catch ( Exception e )
			{
				// The exception text is shown with the [[danger]] suffix, the code becomes 1 and
				// all writes of this run are rolled back.
				AV14msgerror = e.Message;
				GX_msglist.addItem(AV14msgerror + " [[danger]]");
				AV13coderror = 1;
				context.RollbackDataStores( "prc_act_guardar_usuarios_asociados",pr_default);
			}
			cleanup();
		}

		public override void cleanup( )
		{
			// Commit runs on every exit. After a caught exception the work was already rolled
			// back, so nothing of a failed save is kept.
			context.CommitDataStores( "prc_act_guardar_usuarios_asociados",pr_default);
			CloseOpenCursors();
			// Connections are closed only when the procedure created its own context.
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
		/// The P003G4 arrays must exist before pr_default is built, because they are registered as
		/// the result buffers of cursor index 2. The order of the inner arrays matches the cursor
		/// indexes 0 to 4 in getCursors.
		/// </summary>
		public override void initialize( )
		{
			AV8sdt_act_usuario = new GXBaseCollection<Sdtsdt_act_usuario>( context, "sdt_act_usuario", "Intranetu8");
			AV10Websession = context.GetSession();
			AV11sdt_act_usuario_item = new Sdtsdt_act_usuario(context);
			AV12Col_UseCod = new GxSimpleCollection<string>();
			A81TABL_PERM_USUARIO = "";
			A82TABL_PERM_EST = "";
			Gx_emsg = "";
			scmdbuf = "";
			P003G4_A81TABL_PERM_USUARIO = new string[] {""} ;
			P003G4_A71TABL_ID = new long[1] ;
			P003G4_A567TABL_PERM_NOMCOM = new string[] {""} ;
			P003G4_A82TABL_PERM_EST = new string[] {""} ;
			P003G4_n82TABL_PERM_EST = new bool[] {false} ;
			A567TABL_PERM_NOMCOM = "";
			AV14msgerror = "";
			// Helper for the AFPrivado store, which defines no cursors.
			pr_afprivado = new DataStoreProvider(context, new prc_act_guardar_usuarios_asociados__afprivado(),
				new Object[][] {
				}
			);
			pr_default = new DataStoreProvider(context, new prc_act_guardar_usuarios_asociados__default(),
				new Object[][] {
					new Object[] {
					}
					, new Object[] {
					}
					, new Object[] {
					P003G4_A81TABL_PERM_USUARIO, P003G4_A71TABL_ID, P003G4_A567TABL_PERM_NOMCOM, P003G4_A82TABL_PERM_EST, P003G4_n82TABL_PERM_EST
					}
					, new Object[] {
					}
					, new Object[] {
					}
				}
			);
			/* GeneXus formulas. */
			context.Gx_err = 0;
		}

		/// <summary>
		/// 0 or 1, and 1 means at least one row was inserted or marked 'E'.
		/// </summary>
		private short AV15c ;
		/// <summary>
		/// Per user: 1 when the update in cursor 0 found the row, 0 when an insert is needed.
		/// </summary>
		private short AV20GXLvl6 ;
		private int AV13coderror ;
		/// <summary>
		/// 1-based index into AV8sdt_act_usuario.
		/// </summary>
		private int AV19GXV1 ;
		private int GX_INS31 ;
		private long AV9TABL_ID ;
		private long A71TABL_ID ;
		private string Gx_emsg ;
		private string scmdbuf ;
		private bool n82TABL_PERM_EST ;
		private string A81TABL_PERM_USUARIO ;
		private string A82TABL_PERM_EST ;
		private string A567TABL_PERM_NOMCOM ;
		private string AV14msgerror ;
		private IGxSession AV10Websession ;
		private IGxDataStore dsAFPrivado ;
		private IGxDataStore dsDefault ;
		private IDataStoreProvider pr_default ;
		private string[] P003G4_A81TABL_PERM_USUARIO ;
		private long[] P003G4_A71TABL_ID ;
		private string[] P003G4_A567TABL_PERM_NOMCOM ;
		private string[] P003G4_A82TABL_PERM_EST ;
		private bool[] P003G4_n82TABL_PERM_EST ;
		private int aP1_coderror ;
		private IDataStoreProvider pr_afprivado ;
		/// <summary>
		/// Codes of every user in the session list, and the exclusion list for cursor 2.
		/// </summary>
		private GxSimpleCollection<string> AV12Col_UseCod ;
		private GXBaseCollection<Sdtsdt_act_usuario> AV8sdt_act_usuario ;
		private Sdtsdt_act_usuario AV11sdt_act_usuario_item ;
	}

	/// <summary>
	/// Exposes no cursors, and only reports the store name AFPRIVADO.
	/// </summary>
	public class prc_act_guardar_usuarios_asociados__afprivado : DataStoreHelperBase, IDataStoreHelper
	{
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new ICursor[0] ;
		}

		private static CursorDef[] def;

		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				def = new CursorDef[0] ;
			}
		}

		public void getResults( int cursor ,
								IFieldGetter rslt ,
								Object[] buf )
		{
		}

		public void setParameters( int cursor ,
									IFieldSetter stmt ,
									Object[] parms )
		{
		}

		public string getDataStoreName( )
		{
			return "AFPRIVADO";
		}

	}

	/// <summary>
	/// The order in getCursors is the index contract with executePrivate: 0 sets state 'A' for one
	/// user, 1 inserts, 2 selects the rows to remove, 3 updates a state, and 4 calls
	/// usp_completar_datos.
	/// </summary>
	public class prc_act_guardar_usuarios_asociados__default : DataStoreHelperBase, IDataStoreHelper
	{
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new ICursor[] {
				new UpdateCursor(def[0])
				,new UpdateCursor(def[1])
				,new ForEachCursor(def[2])
				,new UpdateCursor(def[3])
				,new CallCursor(def[4])
			};
		}

		/// <summary>
		/// Builds the SQL for cursor 2 and returns it with a flag array of one zero. UPDLOCK takes
		/// SQL Server update locks on the rows read, held until commit or rollback. For example,
		/// the codes U1 and U2 turn into a NOT IN filter over those two codes, limited to the given
		/// board id.
		/// </summary>
		protected Object[] conditional_P003G4( IGxContext context ,
											   string A81TABL_PERM_USUARIO ,
											   GxSimpleCollection<string> AV12Col_UseCod ,
											   long AV9TABL_ID ,
											   long A71TABL_ID )
		{
			string sWhereString = "" ;
			string scmdbuf;
			short[] GXv_int3 ;
			GXv_int3 = new short [1] ;
			Object[] GXv_Object4 ;
			GXv_Object4 = new Object [2] ;
			scmdbuf = "SELECT [TABL_PERM_USUARIO], [TABL_ID], [TABL_PERM_NOMCOM], [TABL_PERM_EST] FROM [TBCNFTAB40] WITH (UPDLOCK)" ;
			scmdbuf = scmdbuf + " WHERE ([TABL_ID] = @AV9TABL_ID)";
			scmdbuf = scmdbuf + " and (Not " + new GxDbmsUtils( new GxSqlServer()).ValueList(AV12Col_UseCod, "[TABL_PERM_USUARIO] IN (", ")") + ")";
			scmdbuf = scmdbuf + sWhereString;
			scmdbuf = scmdbuf + " ORDER BY [TABL_ID]" + "" ;
			GXv_Object4[0] = scmdbuf;
			GXv_Object4[1] = GXv_int3;
			return GXv_Object4 ;
		}

		/// <summary>
		/// Only cursor 2 gets its statement text at run time, and all other cursors use their fixed
		/// text.
		/// </summary>
		public override Object[] getDynamicStatement( int cursor ,
													  IGxContext context ,
													  Object[] dynConstraints )
		{
			switch ( cursor )
			{
					case 2 :
					return conditional_P003G4(context, (string)dynConstraints[0] , (GxSimpleCollection<string>)dynConstraints[1] , (long)dynConstraints[2] , (long)dynConstraints[3] );
			}
			return base.getDynamicStatement(cursor, context, dynConstraints);
		}

		/// <summary>
		/// Static, so it is built on first use and shared by all instances.
		/// </summary>
		private static CursorDef[] def;

		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				Object[] prmP003G2;
				 // Each entry gives a parameter name, SQL type and size in the order setParameters
				 // binds them.
				 prmP003G2 = new Object[] {
				new Object[] {"@AV9TABL_ID",SqlDbType.Decimal,10,0} ,
				new Object[] {"@AV11sdt__1Usuario",SqlDbType.NChar,20,0}
				} ;
				Object[] prmP003G3;
				 prmP003G3 = new Object[] {
				new Object[] {"@TABL_ID",SqlDbType.Decimal,10,0} ,
				new Object[] {"@TABL_PERM_USUARIO",SqlDbType.NVarChar,20,0} ,
				new Object[] {"@TABL_PERM_EST",SqlDbType.NVarChar,1,0}
				} ;
				Object[] prmP003G5;
				 prmP003G5 = new Object[] {
				new Object[] {"@TABL_PERM_EST",SqlDbType.NVarChar,1,0} ,
				new Object[] {"@TABL_ID",SqlDbType.Decimal,10,0} ,
				new Object[] {"@TABL_PERM_USUARIO",SqlDbType.NVarChar,20,0}
				} ;
				Object[] prmP003G6;
				 prmP003G6 = new Object[] {
				} ;
				Object[] prmP003G4;
				 prmP003G4 = new Object[] {
				new Object[] {"@AV9TABL_ID",SqlDbType.Decimal,10,0}
				} ;
				// P003G4 is flagged dynamic, so its text comes from conditional_P003G4 through
				// getDynamicStatement. Cursor 4 calls usp_completar_datos with no parameters.
				def= new CursorDef[] {
					new CursorDef("P003G2", "UPDATE [TBCNFTAB40] SET [TABL_PERM_EST]='A'  WHERE [TABL_ID] = @AV9TABL_ID and [TABL_PERM_USUARIO] = @AV11sdt__1Usuario", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, prmP003G2)
					,new CursorDef("P003G3", "INSERT INTO [TBCNFTAB40]([TABL_ID], [TABL_PERM_USUARIO], [TABL_PERM_EST], [TABL_PERM_NOMCOM], [TABL_PERM_INICIALES]) VALUES(@TABL_ID, @TABL_PERM_USUARIO, @TABL_PERM_EST, '', '')", GxErrorMask.GX_NOMASK, prmP003G3)
					,new CursorDef("P003G4", "scmdbuf", true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this, prmP003G4,1, GxCacheFrequency.ALMOST_NEVER ,true,false )
					,new CursorDef("P003G5", "UPDATE [TBCNFTAB40] SET [TABL_PERM_EST]=@TABL_PERM_EST  WHERE [TABL_ID] = @TABL_ID AND [TABL_PERM_USUARIO] = @TABL_PERM_USUARIO", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, prmP003G5)
					,new CursorDef("P003G6", "usp_completar_datos", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, prmP003G6,0)
				} ;
			}
		}

		/// <summary>
		/// Only cursor 2 returns rows. Columns 1 to 4 fill buffers 0 to 3, and buffer 4 records
		/// whether the state column was NULL.
		/// </summary>
		public void getResults( int cursor ,
								IFieldGetter rslt ,
								Object[] buf )
		{
			switch ( cursor )
			{
					case 2 :
					((string[]) buf[0])[0] = rslt.getVarchar(1) ;
					((long[]) buf[1])[0] = rslt.getLong(2) ;
					((string[]) buf[2])[0] = rslt.getVarchar(3) ;
					((string[]) buf[3])[0] = rslt.getVarchar(4) ;
					((bool[]) buf[4])[0] = rslt.wasNull(4);
					return;
			}
		}

		/// <summary>
		/// Cursors 1 and 3 bind NULL for the state when its null flag is true. executePrivate
		/// always sets that flag to false, so the value is written. Cursor 4 has no parameters and
		/// no case.
		/// </summary>
		public void setParameters( int cursor ,
									IFieldSetter stmt ,
									Object[] parms )
		{
			switch ( cursor )
			{
					case 0 :
					stmt.SetParameter(1, (long)parms[0]);
					stmt.SetParameter(2, (string)parms[1]);
					return;
					case 1 :
					stmt.SetParameter(1, (long)parms[0]);
					stmt.SetParameter(2, (string)parms[1]);
					if ( (bool)parms[2] )
					{
						stmt.setNull( 3 , SqlDbType.NVarChar );
					}
					else
					{
						stmt.SetParameter(3, (string)parms[3]);
					}
					return;
					case 2 :
					short gxdynejbIdx ;
					gxdynejbIdx = 0;
					// The board id is bound as parameter 1 only when the leading flag in parms is
					// zero.
					if ( (short)parms[0] == 0 )
					{
						gxdynejbIdx = (short)(gxdynejbIdx+1);
						stmt.SetParameter(gxdynejbIdx, (long)parms[1]);
					}
					return;
					case 3 :
					if ( (bool)parms[0] )
					{
						stmt.setNull( 1 , SqlDbType.NVarChar );
					}
					else
					{
						stmt.SetParameter(1, (string)parms[1]);
					}
					stmt.SetParameter(2, (long)parms[2]);
					stmt.SetParameter(3, (string)parms[3]);
					return;
			}
		}

	}

}
