/*
 * Delegate type for plugin events, taking the sender and its event arguments.
 */
namespace ZalroLia.PhotoManager.PluginMgr
{
    public delegate void PluginEventHandler(object sender, PluginEventArgs e);
}
