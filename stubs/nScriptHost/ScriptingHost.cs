// Stand-in for the outside script host nScriptHost, which no package registry here serves. It
// compiles the script with System.CodeDom in the script's language (mcs serves C# under Mono),
// hands it the global objects and runs it.
// What a script must declare: a public class with a public static void Main(), and, for each
// global object it uses, a public static field of that class with the global's name (typed as
// object, or as a type from an assembly the script references).
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace nScriptHost
{
	/// <summary>One compiler error of a script.</summary>
	public class CompileError
	{
		private int _line;
		private int _startColumn;
		private string _description;

		public CompileError(int line, int startColumn, string description)
		{
			_line = line;
			_startColumn = startColumn;
			_description = description;
		}

		public int Line { get { return _line; } }
		public int StartColumn { get { return _startColumn; } }
		public string Description { get { return _description; } }
	}

	public class CompileErrorEventArgs : EventArgs
	{
		private CompileError _error;

		public CompileErrorEventArgs(CompileError error)
		{
			_error = error;
		}

		public CompileError Error { get { return _error; } }
	}

	public delegate void CompileErrorHandler(object sender, CompileErrorEventArgs e);

	public class ScriptExceptionEventArgs : EventArgs
	{
		private Exception _exception;

		public ScriptExceptionEventArgs(Exception exception)
		{
			_exception = exception;
		}

		public Exception Exception { get { return _exception; } }
	}

	public delegate void ScriptExeceptionHandler(object sender, ScriptExceptionEventArgs e);

	/// <summary>
	/// Compiles and runs one script at a time.
	/// </summary>
	public class ScriptingHost : IDisposable
	{
		private string _code = "";
		private string _language = "C#";
		private bool _useTemporaryFiles;
		private List<string> _references = new List<string>();
		private Dictionary<string, object> _globals = new Dictionary<string, object>();

		public event ScriptExeceptionHandler ScriptException;
		public event CompileErrorHandler CompileError;
		public event EventHandler ExecutionComplete;

		/// <summary>Compile to files in the temporary folder rather than in memory.</summary>
		public bool UseTemporaryFiles
		{
			get { return _useTemporaryFiles; }
			set { _useTemporaryFiles = value; }
		}

		public void SetScript(string code, string language)
		{
			_code = code;
			_language = language;
		}

		/// <summary>An assembly by name, such as "System.Windows.Forms.dll".</summary>
		public void AddReference(string gacName)
		{
			_references.Add(gacName);
		}

		public void AddReference(string folder, string file)
		{
			_references.Add(Path.Combine(folder, file));
		}

		public void AddGlobalObject(string name, object obj)
		{
			_globals[name] = obj;
		}

		/// <summary>
		/// Compiles the script; raises CompileError for each error, else runs Main, raises
		/// ScriptException for what it throws and ExecutionComplete when it ends.
		/// </summary>
		public void Run()
		{
			CompilerResults results;
			using (CodeDomProvider provider = CodeDomProvider.CreateProvider(_language))
			{
				CompilerParameters parameters = new CompilerParameters(_references.ToArray());
				parameters.GenerateInMemory = !_useTemporaryFiles;
				results = provider.CompileAssemblyFromSource(parameters, _code);
			}

			MethodInfo main = null;
			if (!results.Errors.HasErrors)
			{
				foreach (Type type in results.CompiledAssembly.GetExportedTypes())
				{
					main = type.GetMethod("Main", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
					if (main != null)
						break;
				}
				if (main == null)
					results.Errors.Add(new CompilerError("", 0, 0, "", "The script declares no public static void Main()."));
			}

			if (main == null)
			{
				foreach (CompilerError error in results.Errors)
				{
					if (!error.IsWarning && CompileError != null)
						CompileError(this, new CompileErrorEventArgs(new CompileError(error.Line, error.Column, error.ErrorText)));
				}
				return;
			}

			foreach (KeyValuePair<string, object> global in _globals)
			{
				FieldInfo field = main.DeclaringType.GetField(global.Key, BindingFlags.Public | BindingFlags.Static);
				if (field != null)
					field.SetValue(null, global.Value);
			}

			try
			{
				main.Invoke(null, null);
			}
			catch (TargetInvocationException ex)
			{
				if (ScriptException != null)
					ScriptException(this, new ScriptExceptionEventArgs(ex.InnerException));
			}

			if (ExecutionComplete != null)
				ExecutionComplete(this, EventArgs.Empty);
		}

		/// <summary>
		/// Drops the script; with clearAll, also its references and global objects.
		/// </summary>
		public void ResetEngine(bool clearAll)
		{
			_code = "";
			if (clearAll)
			{
				_references.Clear();
				_globals.Clear();
			}
		}

		public void Dispose()
		{
			ResetEngine(true);
		}
	}
}
