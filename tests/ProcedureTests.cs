/*
 * Tests the list and save procedures against the PostgreSQL store named by GX_CONNECTION_DEFAULT.
 * Direct SQL seeds the people and clears each board. Each save test builds a context whose session
 * holds the picked people as JSON, as the calling page does, then runs the save. Closing the
 * connections afterwards rolls back anything the procedure left uncommitted, since the stub
 * store's Close calls Rollback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Programs;
using GeneXus.Utils;
using Npgsql;
using Xunit;

public class ProcedureTests
{
	static object Sql( string sql, params object[] values )
	{
		using NpgsqlConnection connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("GX_CONNECTION_DEFAULT"));
		connection.Open();
		using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
		for ( int i = 0; i < values.Length; i++ )
			command.Parameters.AddWithValue("p" + i, values[i]);
		return command.ExecuteScalar();
	}

	static void Person( string code, string name, string surname, string state )
	{
		// Deleting the person first lets the test run again without a duplicate key.
		Sql("DELETE FROM OrgCUsuario WHERE OrgCUseCod = @p0", code);
		Sql("INSERT INTO OrgCUsuario (OrgCUseCod, OrgCNomC, OrgCUseEmail, OrgCUseApePat, OrgCUseNom, OrgEstado) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
			code, name + " " + surname, code + "@example.org", surname, name, state);
	}

	static object Member( long board, string code )
	{
		// This gives state, full name and initials joined by '|', for example "A|Ana Ruiz|AR", or
		// null when the board has no row for the code.
		return Sql("SELECT TABL_PERM_EST || '|' || TABL_PERM_NOMCOM || '|' || TABL_PERM_INICIALES FROM TBCNFTAB40 WHERE TABL_ID = @p0 AND TABL_PERM_USUARIO = @p1", board, code);
	}

	static IGxContext Page( params string[] codes )
	{
		IGxContext context = new GxContext( );
		DataStoreUtil.LoadDataStores( context);
		// Each code becomes an item with a name of "N " plus the code, so "zt_s1" gives
		// {"Usuario":"zt_s1","Usuario_nombre":"N zt_s1"}. The other members keep their defaults.
		context.GetSession().Set("ses_sdt_act_usuario", "[" + string.Join(",", codes.Select(c => "{\"Usuario\":\"" + c + "\",\"Usuario_nombre\":\"N " + c + "\"}")) + "]");
		return context;
	}

	static List<string> Save( long board, params string[] codes )
	{
		IGxContext context = Page(codes);
		new prc_act_guardar_usuarios_asociados(context).execute(board, out int coderror);
		context.CloseConnections();
		return context.GX_msglist;
	}

	[Fact]
	public void ListGivesTheActivePeopleInCodeOrder( )
	{
		Person("zt_l2", "<Luis", "\"Soto\"", "A");
		Person("zt_l1", "Ana", "Ruiz", "A");
		// Eva has state "I" and is expected to be left out of the list.
		Person("zt_l0", "Eva", "Paz", "I");
		GXBaseCollection<Sdtsdt_act_usuario> all = new prc_act_lista_por_seleccionar().executeUdp();
		// The list holds every active person in the database, so only this test's zt_l codes are
		// kept.
		List<Sdtsdt_act_usuario> items = Enumerable.Range(1, all.Count).Select(all.Item).Where(p => p.gxTpr_Usuario.StartsWith("zt_l")).ToList();
		Assert.Equal(new[] { "zt_l1", "zt_l2" }, items.Select(p => p.gxTpr_Usuario));
		Assert.Equal("Ana Ruiz", items[0].gxTpr_Usuario_nombre);
		Assert.Equal("zt_l1@example.org", items[0].gxTpr_Usuario_email);
		Assert.Equal("<div class=\"css_act_miembro\" title=\"Ana Ruiz\">AR</div>", items[0].gxTpr_Usuario_html);
		// The initials are the first characters of name and surname. "<Luis" and "\"Soto\"" give <
		// and ", which are HTML-escaped in the badge, as is the title.
		Assert.Equal("<div class=\"css_act_miembro\" title=\"&lt;Luis &quot;Soto&quot;\">&lt;&quot;</div>", items[1].gxTpr_Usuario_html);
		Assert.Equal(0, items[0].gxTpr_Usuario_nuevo);
	}

	[Fact]
	public void SaveAddsRemovesAndReactivatesMembers( )
	{
		Person("zt_s1", "Ana", "Ruiz", "A");
		Person("zt_s2", "Luis", "<Soto>", "A");
		Sql("DELETE FROM TBCNFTAB40 WHERE TABL_ID = @p0", 990001L);
		Assert.Equal(new[] { "Se ha adicinado a <B>N zt_s1</B> a la lista [[success]]", "Se ha adicinado a <B>N zt_s2</B> a la lista [[success]]" }, Save(990001, "zt_s1", "zt_s2"));
		Assert.Equal("A|Ana Ruiz|AR", Member(990001, "zt_s1"));
		Assert.Equal("A|Luis <Soto>|L<", Member(990001, "zt_s2"));
		// Dropping zt_s2 is expected to mark its row E rather than delete it. The message takes
		// the escaped name from the table, not the session's "N zt_s2".
		Assert.Equal(new[] { "Se ha eliminado a <B>Luis &lt;Soto&gt;</B> de la lista [[warning]]" }, Save(990001, "zt_s1"));
		Assert.Equal("E|Luis <Soto>|L<", Member(990001, "zt_s2"));
		Assert.Equal(new[] { "No se realizaron cambios [[warning]]" }, Save(990001, "zt_s1"));
		// Picking zt_s2 again is expected to turn its E row back to A.
		Save(990001, "zt_s1", "zt_s2");
		Assert.Equal("A|Luis <Soto>|L<", Member(990001, "zt_s2"));
	}

	[Fact]
	public void SaveUndoesAllOnAnError( )
	{
		Sql("DELETE FROM TBCNFTAB40 WHERE TABL_ID = @p0", 990002L);
		// The test expects this 21-character code to make the save fail with coderror 1. The check
		// on zt_e1 then shows that the earlier add was undone too.
		IGxContext context = Page("zt_e1", new string('x', 21));
		new prc_act_guardar_usuarios_asociados(context).execute(990002, out int coderror);
		context.CloseConnections();
		Assert.Equal(1, coderror);
		Assert.EndsWith(" [[danger]]", context.GX_msglist.Last());
		Assert.Null(Member(990002, "zt_e1"));
	}

	[Fact]
	public void SubmittedSaveReadsTheCallersSession( )
	{
		Sql("DELETE FROM TBCNFTAB40 WHERE TABL_ID = @p0", 990003L);
		new prc_act_guardar_usuarios_asociados(Page("zt_b1")).executeSubmit(990003, out int coderror);
		// executeSubmit returns before the work is done, so this polls up to 100 times at 100 ms
		// each. No OrgCUsuario row is seeded for zt_b1 here.
		for ( int i = 0; i < 100 && Member(990003, "zt_b1") == null; i++ )
			Thread.Sleep(100);
		Assert.Equal("A||", Member(990003, "zt_b1"));
	}
}
