// The host's part: loads the subassembly, creates it by name and calls its four jobs.
namespace Example
{
	using System;
	using System.IO;
	using System.Reflection;

	class Program
	{
		static void Main()
		{
			string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EdgeKerb_D6.dll");
			Type type = Assembly.LoadFrom(dll).GetType("Subassembly.EdgeKerb_D6", true);
			object subassembly = Activator.CreateInstance(type);
			foreach (string job in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
				type.GetMethod(job).Invoke(subassembly, null);
		}
	}
}
