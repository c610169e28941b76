using System;
using System.Collections.Generic;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// A tagged list of log lines; toString gives the tag and every line added so far.
    /// </summary>
    public class LogEvent
    {
        private readonly string tag;
        private readonly List<string> messages = new List<string>();

        public LogEvent(string tag)
        {
            this.tag = tag;
        }

        public void addMessage(string message)
        {
            lock (messages)
            {
                messages.Add(message);
            }
        }

        public string toString()
        {
            lock (messages)
            {
                return "<" + tag + ">" + Environment.NewLine + string.Join(Environment.NewLine, messages);
            }
        }
    }
}
