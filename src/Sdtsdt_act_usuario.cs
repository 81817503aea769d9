using System;
using GeneXus.Application;
namespace GeneXus.Programs
{
	/// <summary>
	/// One person of the list: code, full name, e-mail, the HTML initials badge and the new flag.
	/// </summary>
	public class Sdtsdt_act_usuario
	{
		public Sdtsdt_act_usuario( IGxContext context )
		{
			this.context = context;
		}

		public string gxTpr_Usuario { get; set; } = "";
		public string gxTpr_Usuario_nombre { get; set; } = "";
		public string gxTpr_Usuario_email { get; set; } = "";
		public string gxTpr_Usuario_html { get; set; } = "";
		public short gxTpr_Usuario_nuevo { get; set; }

		protected IGxContext context ;
	}

}
