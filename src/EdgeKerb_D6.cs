namespace Subassembly
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using System.CodeDom.Compiler;
	using Microsoft.CSharp;

	class EdgeKerb_D6
	{
		#region Fields
		private static object		_subassemblyProxy				= null;
		private static MethodInfo	_DrawMethod						= null;
		private static MethodInfo	_GetLogicalNamesMethod			= null;
		private static MethodInfo	_GetInputParametersMethod		= null;
		private static MethodInfo	_GetOutputParametersMethod		= null;
		#endregion

		#region Ctor
		static EdgeKerb_D6()
		{
			#region Compile assembly
			string assemblyPath	= Path.GetDirectoryName(
									Assembly.GetExecutingAssembly().
										Location);
			string proxyDllPath	= Path.Combine(assemblyPath, 
										"1427c7b0831544e5a9f0cca6c5979109_Proxy.dll");
			string executablePath	= Path.GetDirectoryName(Application.ExecutablePath);

			// Compose template code file
			string templateFile = Path.Combine(executablePath, "ProxyDllTemplate.tpl");

			// Whether need to compile the code
			bool isCompileNeeded = false;
			// A missing DLL always forces a compile, even without a template; ReadAllText then
			// throws inside the static constructor, which surfaces as TypeInitializationException
			// on first use of the class.
			if (!File.Exists(proxyDllPath))
			{
				isCompileNeeded = true;
			}
			else
			{
				if (File.Exists(templateFile))
				{
					DateTime dllTime	= File.GetLastWriteTime(proxyDllPath);
					DateTime tplTime	= File.GetLastWriteTime(templateFile);

					// The DLL is rebuilt only when it is strictly older than the template; equal
					// timestamps keep the existing build.
					if (dllTime < tplTime)
						isCompileNeeded = true;
				}
				else
				{
					// When the DLL exists but the template does not, the existing DLL is used as it is.
				}
			}

			// Compile the DLL based on the updated template file
			if (isCompileNeeded)
			{
				// Code templates
				string proxyCode	= File.ReadAllText(templateFile);
				proxyCode	= proxyCode.Replace("%SubassemblyClassName_Proxy%", 
					"EdgeKerb_D6");
				proxyCode	= proxyCode.Replace("%XamlFileName_Proxy%", 
					"1427c7b0831544e5a9f0cca6c5979109");
				proxyCode	= proxyCode.Replace("%Version_Proxy%", 
					"13.4.1358.0");
			
				// Referenced assemblies
				string windowsSystem =		"System.Windows.Forms.dll";
				string microsoftCSharp =	"Microsoft.CSharp.dll";
				string systemGeneral =		"System.dll";

				string[] referencedAssemblies =
				{
					windowsSystem,
					microsoftCSharp,
					systemGeneral
				};

				// Delete the DLL if already exists
				// so that we can generate new one
				if (File.Exists(proxyDllPath))
					File.Delete(proxyDllPath);

				// Compile the source codes and generate a new DLL
				CompileCodes(proxyCode, referencedAssemblies, proxyDllPath);
			}

			InitializeMethods(proxyDllPath);
			#endregion
		}
		
		private static void InitializeMethods(string dllFile)
		{
			// Any load, lookup or construction failure is rethrown with its cause, so it surfaces
			// as TypeInitializationException on first use of the class.
			try
			{
				Assembly asm = Assembly.LoadFrom(dllFile);
				// Passing true makes GetType throw rather than return null when the type name is
				// absent from the generated code.
				System.Type type = 
					asm.GetType
					(
					"Autodesk.SubassemblyComposer.CivilRuntime.EdgeKerb_D6", 
					true
					);
				
				//the current methods need to implement
				_DrawMethod = type.GetMethod("Draw");
				// GetMethod returns null for a missing name and throws for an overloaded one, so the
				// template must declare exactly one public method of each name.
				_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = 
					type.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = 
					type.GetMethod("GetOutputParameters");

				//create an instance for the proxy class (user class)
				_subassemblyProxy = Activator.CreateInstance(type);
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Failed to load the proxy DLL " + dllFile + "!", ex);
			}
		}

		private static void CompileCodes
		(
			string sourceCodes, 
			string[] assembliesReferenced, 
			string outputDLLPath
		)
		{
			// The compiled DLL is written to disk, not kept in memory, because InitializeMethods
			// loads it back by path.
			CompilerParameters cs	= 
				new CompilerParameters(assembliesReferenced, outputDLLPath, true);
			cs.GenerateExecutable	= false;
			
			using (CSharpCodeProvider cp = new CSharpCodeProvider())
			{
				CompilerResults cr	= cp.CompileAssemblyFromSource(cs, sourceCodes);
				if (cr.Errors.HasErrors)
				{
					throw new ApplicationException
						(
						"Failed to compile assembly from source!" + Environment.NewLine + 
						string.Join(Environment.NewLine, cr.Errors.Cast<CompilerError>())
						);
				}
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Call "Draw" method in the user subassembly
		/// </summary>
		public void Draw()
		{
			// Each wrapper passes no arguments, so the proxy methods must take no parameters;
			// return values are discarded.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}

		/// <summary>
		/// Call "GetLogicalNames" method in the user subassembly
		/// </summary>
		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		/// <summary>
		/// Call "GetOutputParameters" method in the user subassembly
		/// </summary>
		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}

		/// <summary>
		/// Call "GetInputParameters" method in the user subassembly
		/// </summary>
		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
		#endregion
	}
}
