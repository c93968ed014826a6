/*
 * Exercises the application's message bus and script runner inside a started PhotoManagerApp with
 * test plugins attached. Messages are registered by name and subscribed per plugin identifier.
 * They are then either sent at once or posted for delivery when the message loop is idle. Plugins
 * record the messages they receive and answer with their type name, which the tests read back from
 * EventMessageArgs. Scripts are C# source built by Scripts and run either inline or on their own
 * thread. They set CurrentFolder through a static Application field, so a changed folder proves
 * the script ran. Threaded outcomes are polled with TestApp.Wait.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZalroLia.Data;
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.Tests
{
	/// <summary>Scripts that reach the Application object.</summary>
	internal static class Scripts
	{
		/// <summary>
		/// The only assembly the script references is the one that defines IApplication, so the
		/// script source can name ZalroLia.PluginLib types. The ID also forms the name: an ID of 3
		/// gives "Script 3".
		/// </summary>
		public static ScriptCodeItem Item(int id, string code, bool ownThread)
		{
			ScriptCodeItem item = new ScriptCodeItem();
			item.ID = id;
			item.ScriptName = "Script " + id;
			item.Code = code;
			item.ExecuteOnOwnThread = ownThread;
			item.PathReferences = new string[] { typeof(IApplication).Assembly.Location };
			return item;
		}

		/// <summary>
		/// The folder is pasted between quotes without escaping, so it must contain no quote or
		/// backslash or the script will not compile.
		/// </summary>
		public static string SetFolder(string folder)
		{
			return "public class Script { public static ZalroLia.PluginLib.IApplication Application; "
				+ "public static void Main() { Application.CurrentFolder = \"" + folder + "\"; } }";
		}
	}

	public class MessageAndScriptTests
	{
		[Fact]
		public void SentMessagesReachEverySubscriberEvenWhenOneThrowsOrUnsubscribes()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(ControlTabPlugin), typeof(MainTabPlugin)))
				{
					PhotoManagerApp app = test.Start();
					ControlTabPlugin thrower = test.Plugin<ControlTabPlugin>();
					MainTabPlugin other = test.Plugin<MainTabPlugin>();
					// Message numbers start at 4096 and grow by one for each new name. Registering
					// a known name again returns its existing number, so "first" stays 4096 after
					// "second" received 4097.
					Assert.Equal(4096, app.RegisterMessage("first"));
					int message = app.RegisterMessage("second");
					Assert.Equal(4097, message);
					Assert.Equal(4096, app.RegisterMessage("first"));

					app.SubscribeEventMessage(thrower.PluginIdentifier, message);
					app.SubscribeEventMessage(other.PluginIdentifier, message);
					// Subscribing the same plugin twice still delivers a single copy, as the count
					// of 1 below checks.
					app.SubscribeEventMessage(other.PluginIdentifier, message);
					thrower.Throws = true;
					EventMessageArgs args = new EventMessageArgs();
					// The exception thrown by one subscriber does not stop delivery. The other
					// plugin still receives the message and is the only one that answers.
					app.SendEventMessage(message, args);
					Assert.Contains(message, thrower.Received);
					Assert.Equal(1, other.Received.FindAll(delegate(int m) { return m == message; }).Count);
					Assert.Equal(new object[] { "MainTabPlugin" }, args.GetAllResponses());

					thrower.Throws = false;
					// A subscriber that unsubscribes while handling the message must not stop the
					// message reaching the remaining subscribers.
					thrower.Unsubscribes = true;
					app.SendEventMessage(message, new EventMessageArgs());
					Assert.Equal(2, other.Received.FindAll(delegate(int m) { return m == message; }).Count);

					app.UnsubscribeEventMessage(other.PluginIdentifier, message);
					// Sending throws ArgumentException in three cases: the message has no
					// subscribers left, the number was never registered (5000), or the number is
					// registered but has no subscribers (4096).
					Assert.Throws<ArgumentException>(delegate { app.SendEventMessage(message, new EventMessageArgs()); });
					Assert.Throws<ArgumentException>(delegate { app.SendEventMessage(5000, new EventMessageArgs()); });
					Assert.Throws<ArgumentException>(delegate { app.SendEventMessage(4096, new EventMessageArgs()); });
				}
			});
		}

		[Fact]
		public void APostedMessageIsDeliveredOnIdleAndItsCallbackSeesTheAnswers()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(MainTabPlugin)))
				{
					PhotoManagerApp app = test.Start();
					MainTabPlugin plugin = test.Plugin<MainTabPlugin>();
					object[] answers = null;
					app.PostEventMessage(EventMessage.SELECTION_CHANGED, new EventMessageArgs(), delegate(EventMessageArgs args) { answers = args.GetAllResponses(); });
					// PostEventMessage returns before delivery. The plugin receives the message,
					// and the callback gets the answers, only once RunLoop lets the idle handler
					// run.
					Assert.False(plugin.Got(EventMessage.SELECTION_CHANGED));

					TestApp.RunLoop(delegate { return answers != null; });
					Assert.True(plugin.Got(EventMessage.SELECTION_CHANGED));
					Assert.Equal(new object[] { "MainTabPlugin" }, answers);
				}
			});
		}

		[Fact]
		public void CurrentFolderAndImageSendTheirMessagesAndTheSelectionAddsAndRemovesImages()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(MainTabPlugin)))
				{
					PhotoManagerApp app = test.Start();
					MainTabPlugin plugin = test.Plugin<MainTabPlugin>();
					// Setting the folder sends only CURRENT_FOLDER_CHANGED. Setting the image,
					// even to null, sends SELECTION_CHANGED.
					app.CurrentFolder = "/photos";
					Assert.True(plugin.Got(EventMessage.CURRENT_FOLDER_CHANGED));
					Assert.False(plugin.Got(EventMessage.SELECTION_CHANGED));
					app.CurrentImage = null;
					Assert.True(plugin.Got(EventMessage.SELECTION_CHANGED));

					ImageFile a = new ImageFile("a.jpg"), b = new ImageFile("b.jpg");
					IImageSelection selection = app.CurrentSelection;
					selection.AddImage(a);
					// Duplicates are kept and RemoveImage takes out the first match. Here a, then
					// b and a, gives a, b, a, and removing a leaves b, a.
					selection.AddImages(new ImageFile[] { b, a });
					selection.RemoveImage(a);
					Assert.Equal(new ImageFile[] { b, a }, selection.Images);
					selection.ClearSelection();
					Assert.Equal(0, selection.ImageCount);
				}
			});
		}

		[Fact]
		public void ScriptsRunInlineAndOnTheirOwnThreadAndReachTheApplication()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(MainTabPlugin)))
				{
					PhotoManagerApp app = test.Start();
					MainTabPlugin plugin = test.Plugin<MainTabPlugin>();
					// An inline script has finished when RunScript returns. It is bracketed by
					// SCRIPT_EXECUTION_BEGIN and SCRIPT_EXECUTION_COMPLETE.
					app.RunScript(Scripts.Item(1, Scripts.SetFolder("/inline"), false));
					Assert.Equal("/inline", app.CurrentFolder);
					Assert.True(plugin.Got(EventMessage.SCRIPT_EXECUTION_BEGIN));
					Assert.True(plugin.Got(EventMessage.SCRIPT_EXECUTION_COMPLETE));

					app.RunScript(Scripts.Item(2, Scripts.SetFolder("/threaded"), true));
					TestApp.Wait(delegate { return app.CurrentFolder == "/threaded"; });

					// Source that does not compile leaves RunScript returning normally, and the
					// failure arrives later as SCRIPT_COMPILE_ERROR.
					app.RunScript(Scripts.Item(3, "this is not C#", true));
					TestApp.Wait(delegate { return plugin.Got(EventMessage.SCRIPT_COMPILE_ERROR); });
				}
			});
		}

		[Fact]
		public void DatabaseScriptsRunWhenTheirTriggerMessageIsSent()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(DbPlugin)))
				{
					// Naming the TestDb manager in the PhotoManager config lets DbPlugin supply a
					// script tied to DbPlugin.TriggerMessage.
					test.Write("PhotoManager", "<Database><DBManager>TestDb</DBManager></Database>");
					DbPlugin.ScriptCode = Scripts.SetFolder("/triggered");
					PhotoManagerApp app = test.Start();
					// The triggers are not yet registered when OnAppWindowDisplayed returns. The
					// test therefore polls the private _scriptTriggers dictionary, holding a lock
					// on it, until the trigger message appears as a key.
					app.OnAppWindowDisplayed(null);
					TestApp.Wait(delegate
					{
						lock (TestApp.Get(app, "_scriptTriggers"))
							return ((Dictionary<int, List<ScriptEventTrigger>>)TestApp.Get(app, "_scriptTriggers")).ContainsKey(DbPlugin.TriggerMessage);
					});

					// Sending the trigger message runs the database script before SendEventMessage
					// returns, so CurrentFolder has already changed on the next line.
					app.SendEventMessage(DbPlugin.TriggerMessage, new EventMessageArgs());
					Assert.Equal("/triggered", app.CurrentFolder);
				}
			});
		}
	}
}
