// Stand-in for Spine's runtime (spine-csharp): skeleton data, bones, slots, skins, attachments and the animation state.
// Animations carry no timelines, only a duration and event keys.
using System;
using System.Collections.Generic;

namespace Spine {
	public class Animation {
		public string Name { get; }
		public float Duration { get; }
		internal readonly List<Event> events = new List<Event>();
		public Animation(string name, float duration) { Name = name; Duration = duration; }
	}

	public class EventData {
		public string Name { get; }
		public EventData(string name) { Name = name; }
	}

	public class Event {
		public EventData Data { get; }
		public float Time { get; }
		public Event(float time, EventData data) { Time = time; Data = data; }
	}

	public class SlotData {
		public int Index { get; }
		public string Name { get; }
		public SlotData(int index, string name) { Index = index; Name = name; }
	}

	public class Bone {
		public string Name;
		public float Rotation, WorldX, WorldY;
	}

	public class Slot {
		public SlotData data;
		public Attachment attachment;
	}

	public abstract class Attachment {
		public string Name { get; }
		protected Attachment(string name) { Name = name; }
	}

	/// <summary>A quad of Width x Height around (X, Y) plus the region offset, rotated; UpdateOffset computes its corners.</summary>
	public class RegionAttachment : Attachment {
		public float X, Y, Rotation, Width, Height, RegionOffsetX, RegionOffsetY;
		public readonly float[] Offset = new float[8];
		public RegionAttachment(string name) : base(name) {}

		public void UpdateOffset() {
			float l = RegionOffsetX - Width / 2, b = RegionOffsetY - Height / 2, r = l + Width, t = b + Height;
			double a = Rotation * Math.PI / 180;
			float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
			float[] p = { l, b, l, t, r, t, r, b };
			for (int i = 0; i < 8; i += 2) {
				Offset[i] = p[i] * cos - p[i + 1] * sin + X;
				Offset[i + 1] = p[i] * sin + p[i + 1] * cos + Y;
			}
		}
	}

	// The placeholder skeletons' skins hold no set-up attachments: a slot finds none.
	public class Skin {
		public string Name { get; }
		public Skin(string name) { Name = name; }

		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments) { }
	}

	/// <summary>
	/// Built by the host: FindAnimation gives any name an animation of defaultDuration unless added with
	/// AddAnimation. Slots and bones are named with AddSlot / AddBone; defaultSkin is the skin a skeleton starts with.
	/// </summary>
	public class SkeletonData {
		readonly Dictionary<string, Animation> _animations = new Dictionary<string, Animation>();
		internal readonly List<SlotData> slots = new List<SlotData>();
		internal readonly List<Bone> bones = new List<Bone>();
		public string Name { get; }
		public float defaultDuration = 1;
		public Skin defaultSkin = new Skin("default");
		public SkeletonData(string name) { Name = name; }

		public Animation AddAnimation(string name, float duration) { return _animations[name] = new Animation(name, duration); }

		public Animation FindAnimation(string name) {
			if (name == null) return null;
			return _animations.TryGetValue(name, out var a) ? a : AddAnimation(name, defaultDuration);
		}

		public void AddEvent(string animationName, float time, string eventName) {
			var events = FindAnimation(animationName).events;
			events.Add(new Event(time, new EventData(eventName)));
			events.Sort((a, b) => a.Time.CompareTo(b.Time));
		}

		public SlotData AddSlot(string name) {
			var s = new SlotData(slots.Count, name);
			slots.Add(s);
			return s;
		}

		public void AddBone(string name, float x = 0, float y = 0) { bones.Add(new Bone { Name = name, WorldX = x, WorldY = y }); }
	}

	/// <summary>An instance of SkeletonData: its bones, and its slots holding the skin's first attachment for each.</summary>
	public class Skeleton {
		public readonly List<Bone> bones = new List<Bone>();
		public readonly List<Slot> slots = new List<Slot>();
		public SkeletonData Data { get; }
		public Skin skin;
		public bool FlipX;
		public float R = 1, G = 1, B = 1, A = 1;

		public Skeleton(SkeletonData data) {
			Data = data;
			skin = data.defaultSkin;
			foreach (var b in data.bones) bones.Add(new Bone { Name = b.Name, WorldX = b.WorldX, WorldY = b.WorldY });
			var found = new List<Attachment>();
			foreach (var s in data.slots) {
				found.Clear();
				skin.FindAttachmentsForSlot(s.Index, found);
				slots.Add(new Slot { data = s, attachment = found.Count > 0 ? found[0] : null });
			}
		}

		public Bone FindBone(string name) { return bones.Find(b => b.Name == name); }
		public Slot FindSlot(string name) { return slots.Find(s => s.data.Name == name); }
	}

	public class TrackEntry {
		public Animation Animation { get; internal set; }
		public bool Loop { get; internal set; }
		public float TrackTime { get; internal set; }
		internal float applied = -1;
	}

	public delegate void TrackEntryDelegate(TrackEntry entry);
	public delegate void TrackEntryEventDelegate(TrackEntry entry, Event e);

	/// <summary>
	/// Plays one animation per track. Update fires Event for keys passed (a key at 0 fires at each start) and
	/// Complete at each end of the animation (every loop); a non-looping one then holds its last frame.
	/// </summary>
	public class AnimationState {
		readonly SkeletonData _data;
		readonly List<TrackEntry> _tracks = new List<TrackEntry>();
		internal string owner;
		public event TrackEntryDelegate Complete;
		public event TrackEntryEventDelegate Event;
		public AnimationState(SkeletonData data) { _data = data; }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
			var entry = new TrackEntry { Animation = _data.FindAnimation(animationName), Loop = loop };
			while (_tracks.Count <= trackIndex) _tracks.Add(null);
			_tracks[trackIndex] = entry;
			StandIn.Engine.Print("[anim] " + owner + ": " + animationName + (loop ? " (loop)" : ""));
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex) { return trackIndex < _tracks.Count ? _tracks[trackIndex] : null; }

		public void Update(float delta) {
			for (int i = 0; i < _tracks.Count; i++) {
				var e = _tracks[i];
				if (e == null) continue;
				float d = e.Animation.Duration, lo = e.applied, hi = e.TrackTime += delta;
				e.applied = hi;
				if (!e.Loop && lo >= d) continue;
				bool cycles = e.Loop && d > 0;
				for (int k = cycles && lo > 0 ? (int)(lo / d) : 0, last = cycles ? (int)(hi / d) : 0; k <= last; k++) {
					float start = k * d;
					foreach (var ev in e.Animation.events.ToArray()) {
						float t = start + ev.Time;
						if (t > lo && t <= hi && ev.Time <= d) {
							Event?.Invoke(e, ev);
							if (_tracks[i] != e) break;
						}
					}
					if (_tracks[i] != e) break;
					if (start + d > lo && start + d <= hi) Complete?.Invoke(e);
					if (_tracks[i] != e) break;
				}
			}
		}
	}
}
