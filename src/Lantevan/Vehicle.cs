/*
 * Records where each child Character sits in a vehicle: Start reads every Character found under
 * the object, updating the stored PassengerInfo with the same name or adding a new one, and
 * lookups return position and depth by name.
 */
using Lantevan;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lantevan {

	[Serializable]
	public class PassengerInfo {
		public string passengerName;
		public int depth;
		public Vector2 position = Vector2.zero;
		
		public PassengerInfo(Character p) {
			passengerName = p.name;
			depth = p.depth;
			position = p.position;
		}
	}

	public class Vehicle: MonoBehaviour {
		public List<PassengerInfo> passengers;

		protected void Start() {
			Character[] children = this.GetComponentsInChildren<Character>();
			int l = children != null ? children.Length : 0;
			for (int i = 0; i < l; i++) {
				Character child = children[i];
				PassengerInfo info = GetPassengerInfoForCharacter(child);
				// Matching is by name only, so an entry serialized earlier is refreshed instead of
				// duplicated.
				if (info == null) {
					passengers.Add(new PassengerInfo(child));
				} else {
					info.position = child.position;
					info.depth = child.depth;
				}
			}
		}

		public PassengerInfo GetPassengerInfoForCharacter(Character p)
		{
			foreach (PassengerInfo info in passengers) {
				if (info.passengerName == p.name) {
					return info;
				}
			}
			return null;
		}

		public Vector2 GetPositionForPassenger(Character p)
		{
			PassengerInfo info = GetPassengerInfoForCharacter(p);
			// Unknown passengers get position zero and depth 0.
			return info != null ? info.position : Vector2.zero;
		}

		public int GetDepthForPassenger(Character p)
		{
			PassengerInfo info = GetPassengerInfoForCharacter(p);
			return info != null ? info.depth : 0;
		}
	}
}
