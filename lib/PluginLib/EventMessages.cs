using System;
using System.Collections.Generic;

namespace ZalroLia.PluginLib
{
	/// <summary>
	/// The host's own messages. Ids from 4096 up are handed out by IApplication.RegisterMessage.
	/// </summary>
	public enum EventMessage
	{
		TIME_TICK = 1,
		APP_STARTUP_COMPLETE_INIT,
		STARTUP_COMPLETE,
		APP_SHUTDOWN,
		SELECTION_CHANGED,
		CURRENT_FOLDER_CHANGED,
		SCRIPT_EXECUTION_BEGIN,
		SCRIPT_EXECUTION_COMPLETE,
		SCRIPT_EXECUTION_ERROR,
		SCRIPT_COMPILE_ERROR
	}

	/// <summary>
	/// The arguments of a message. Each handler may answer; the sender reads all answers.
	/// </summary>
	public class EventMessageArgs : EventArgs
	{
		private List<object> _responses = new List<object>();

		public void AddResponse(object response)
		{
			lock (_responses)
			{
				_responses.Add(response);
			}
		}

		public object[] GetAllResponses()
		{
			lock (_responses)
			{
				return _responses.ToArray();
			}
		}
	}

	/// <summary>Called once a posted message has reached its handlers.</summary>
	public delegate void EventMessageCallback(EventMessageArgs args);

	/// <summary>Sent when a script begins or completes.</summary>
	public class ScriptExecutionEventMessageArgs : EventMessageArgs
	{
		private ScriptCodeItem _codeItem;

		public ScriptExecutionEventMessageArgs(ScriptCodeItem codeItem)
		{
			_codeItem = codeItem;
		}

		public ScriptCodeItem CodeItem
		{
			get { return _codeItem; }
		}
	}

	/// <summary>Sent when a script throws.</summary>
	public class ScriptExecutionErrorEventMessageArgs : EventMessageArgs
	{
		private Exception _exception;

		public ScriptExecutionErrorEventMessageArgs(Exception exception)
		{
			_exception = exception;
		}

		public Exception Exception
		{
			get { return _exception; }
		}
	}

	/// <summary>Sent for each compile error of a script; Error is the script host's error.</summary>
	public class ScriptCompileErrorEventMessageArgs : EventMessageArgs
	{
		private object _error;

		public ScriptCompileErrorEventMessageArgs(object error)
		{
			_error = error;
		}

		public object Error
		{
			get { return _error; }
		}
	}
}
