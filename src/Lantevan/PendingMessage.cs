/*
 * Waits for one expected string: Received checks each incoming message against it, and complete
 * turns true on the first exact match.
 */
using UnityEngine;

namespace Lantevan
{
    internal class PendingMessage : ICompletable
    {
        private bool _recieved;
        public string message;

        public PendingMessage(string message)
        {
            this.message = message;
        }

        public bool complete
        {
            get { return _recieved; }
        }

        public void Received(string message)
        {
            // The match is case-sensitive, and nothing here clears the flag once it is set.
            if (message == this.message)
            {
                _recieved = true;
            }
        }
    }
}
