namespace ZalroLia.PluginLib
{
	/// <summary>
	/// An object handed to scripts under a variable name.
	/// </summary>
	public class ScriptableObject
	{
		private string _variableName;
		private object _scriptObject;

		public ScriptableObject(string variableName, object scriptObject)
		{
			_variableName = variableName;
			_scriptObject = scriptObject;
		}

		public string VariableName
		{
			get { return _variableName; }
		}

		public object ScriptObject
		{
			get { return _scriptObject; }
		}
	}

	/// <summary>
	/// A script with its language and the assemblies it references.
	/// </summary>
	public class ScriptCodeItem
	{
		private int _id;
		private string _scriptName = "";
		private string _code = "";
		private string _language = "C#";
		private bool _executeOnOwnThread;
		private string[] _gacReferences = new string[0];
		private string[] _pathReferences = new string[0];

		public int ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public string ScriptName
		{
			get { return _scriptName; }
			set { _scriptName = value; }
		}

		public string Code
		{
			get { return _code; }
			set { _code = value; }
		}

		/// <summary>A CodeDom language name, such as "C#".</summary>
		public string Language
		{
			get { return _language; }
			set { _language = value; }
		}

		public bool ExecuteOnOwnThread
		{
			get { return _executeOnOwnThread; }
			set { _executeOnOwnThread = value; }
		}

		/// <summary>Assemblies by name, such as "System.Windows.Forms.dll".</summary>
		public string[] GACReferences
		{
			get { return _gacReferences; }
			set { _gacReferences = value; }
		}

		/// <summary>Assemblies by full path.</summary>
		public string[] PathReferences
		{
			get { return _pathReferences; }
			set { _pathReferences = value; }
		}
	}

	/// <summary>
	/// Runs the script ScriptID whenever the message EventMessageID is sent.
	/// </summary>
	public class ScriptEventTrigger
	{
		private int _scriptID;
		private int _eventMessageID;

		public ScriptEventTrigger(int scriptID, int eventMessageID)
		{
			_scriptID = scriptID;
			_eventMessageID = eventMessageID;
		}

		public int ScriptID
		{
			get { return _scriptID; }
		}

		public int EventMessageID
		{
			get { return _eventMessageID; }
		}
	}
}
