// Stand-in for the host CAD program's proxy template: each job prints its own name, and no subassembly logic runs.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	using System;

	public class %SubassemblyClassName_Proxy%
	{
		private static void Say(string job)
		{
			Console.WriteLine("%SubassemblyClassName_Proxy%." + job + " %XamlFileName_Proxy% %Version_Proxy%");
		}

		public void GetLogicalNames()		{ Say("GetLogicalNames"); }
		public void GetInputParameters()	{ Say("GetInputParameters"); }
		public void GetOutputParameters()	{ Say("GetOutputParameters"); }
		public void Draw()					{ Say("Draw"); }
	}
}
