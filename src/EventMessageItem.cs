/*
 * Bundles an integer message code with its arguments and callback; the fields are set only by the
 * constructor and exposed through getters alone.
 */
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager
{
    public class EventMessageItem
    {
        private int _message;
        private EventMessageArgs _args;
        private EventMessageCallback _callback;

        /// <summary>
        /// Stores each argument unchecked, so a null args or callback reaches the properties
        /// unchanged.
        /// </summary>
        public EventMessageItem(int message, EventMessageArgs args, EventMessageCallback callback)
        {
            _message = message;
            _args = args;
            _callback = callback;
        }

        public int Message
        {
            get { return _message; }
        }

        public EventMessageArgs Args
        {
            get { return _args; }
        }

        public EventMessageCallback Callback
        {
            get { return _callback; }
        }
    }
}
