/*
 * Maps each message name to a list of handlers. AddListener creates the list on first use, and
 * Handle calls each handler for a message in registration order with the sender and data, doing
 * nothing for unknown messages.
 */
using System;
using System.Collections.Generic;

namespace Lantevan {
	public class MessageListener : Dictionary<string, List<Action<Entity, object>>> {
		public void AddListener(string message, Action<Entity, object> action) {
			List<Action<Entity, object>> actions = null;
			if (!TryGetValue(message, out actions)) {
				actions = new List<Action<Entity, object>>();
				Add(message, actions);
			}

			actions.Add(action);
		}

		public void Handle(string message, Entity sender, object data) {
			List<Action<Entity, object>> actions = null;

			if (TryGetValue(message, out actions)) {
				for (var i = 0; i < actions.Count; i++) {
					actions[i](sender, data);
				}
			}
		}
	}
}
