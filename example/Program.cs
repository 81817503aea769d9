// The calling page's part: lists the people that can be picked, puts those with the given codes
// into the web session and saves them as the members of the board.
// Use: dotnet run --project example -- BOARD CODE...
using System;
using System.Linq;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Programs;
using GeneXus.Utils;

IGxContext context = new GxContext( );
DataStoreUtil.LoadDataStores( context);
GXBaseCollection<Sdtsdt_act_usuario> people = new prc_act_lista_por_seleccionar(context).executeUdp();
GXBaseCollection<Sdtsdt_act_usuario> picked = new GXBaseCollection<Sdtsdt_act_usuario>(context, "sdt_act_usuario", "Intranetu8");
for ( int i = 1; i <= people.Count; i++ )
{
	Sdtsdt_act_usuario person = people.Item(i);
	Console.WriteLine(person.gxTpr_Usuario + "\t" + person.gxTpr_Usuario_nombre + "\t" + person.gxTpr_Usuario_email);
	if ( args.Skip(1).Contains(person.gxTpr_Usuario) )
		picked.Add(person, 0);
}
context.GetSession().Set("ses_sdt_act_usuario", picked.ToJSonString());
new prc_act_guardar_usuarios_asociados(context).execute(long.Parse(args[0]), out int coderror);
Console.WriteLine("coderror: " + coderror);
foreach ( string message in context.GX_msglist )
	Console.WriteLine(message);
context.CloseConnections();
