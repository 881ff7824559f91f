/*
 * Builds scripts as ordered lists of instructions through chained calls, each call appending one
 * Instr and returning the same Script. The instructions are read back by index through instrCount
 * and GetInstr. Each Instr has an Init hook taking a ScriptState and a Run that returns a bool.
 * WaitInstr uses these to set up blocking on the state in Init and report true from Run once the
 * state is no longer blocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lantevan {	
	public class Script {		
		List<Instr> _instr = new List<Instr>();

		public int instrCount { get { return _instr.Count; } }

		public Instr GetInstr(int index) {
			return _instr[index];
		}

		/// <summary>
		/// Adapts a bool function to ICompletable; complete calls the function on every read.
		/// </summary>
		class CompletableAction : ICompletable {
			public CompletableAction(Func<bool> func) {
				_func = func;
			}

			public bool complete {
				get { return _func(); }
			}

			Func<bool> _func;
		}

		public Script Wait(float time = 0) {
			return AddInstr(new WaitInstr(time));
		}

		public Script Wait(string message) {
			return AddInstr(new WaitInstr(message));
		}

		/// <summary>
		/// Sets up the wait like Wait(time) and then calls StashBlocking on the state.
		/// </summary>
		public Script DeferWait(float time = 0) {
			return AddInstr(new WaitInstr(time, defer: true));
		}

		public Script Wait(ICompletable block) {
			return AddInstr(new WaitInstr(block));
		}

		public Script Wait(Func<bool> action) {
			return Wait(new CompletableAction(action));
		}

		/// <summary>
		/// Negative infinity together with defer is the marker WaitInstr.Init treats as
		/// RestoreBlocking instead of a timed wait.
		/// </summary>
		public Script WaitAll() {
			return AddInstr(new WaitInstr(float.NegativeInfinity, defer: true));
		}

		/// <summary>
		/// Each call builds a one-entity list held by the TargetInstr.
		/// </summary>
		public Script Target(Entity e) {
			List<Entity> t = new List<Entity>();
			t.Add(e);
			return AddInstr(new TargetInstr(t));
		}

		public Script Target(string name) {
			return AddInstr(TargetFindInstr.Name(name));
		}

		public Script TargetTag(string tag) {
			return AddInstr(TargetFindInstr.Tag(tag));
		}

		public Script Filter(Func<Entity, bool> filter) {
			return AddInstr(new FilterInstr(filter));
		}

		public Script Kill() {
			return AddInstr(new KillInstr());
		}

		public Script Broadcast(string message, object data = null, float range = -1) {
			return AddInstr(new BroadcastInstr(message, data, range));
		}

		public Script Log(string message) {
			return AddInstr(new LogInstr(message));
		}

		public Script PlaySound(AudioClip clip, float volume = 1, bool loop = false) {
			return AddInstr(new PlaySoundInstr(clip, volume, loop));
		}


		public Script Anim(float duration, Func<float, float> easing = null, float delay = 0) {
			return AddInstr(new AnimInstr(duration, easing, delay));
		}

		public Script EndAnim() {
			return AddInstr(new EndAnimInstr());
		}

		public Script Position(Vector2 value) {
			return AddInstr(TransformInstr.Position(value));
		}

		public Script Position(float x, float y) {
			return Position(new Vector2(x, y));
		}

		public Script Move(Vector2 value) {
			return AddInstr(TransformInstr.Move(value));
		}

		public Script Move(float x, float y) {
			return Move(new Vector2(x, y));
		}

		public Script Scale(Vector2 value) {
			return AddInstr(TransformInstr.Scale(value));
		}

		public Script Scale(float x, float y) {
			return Scale(new Vector2(x, y));
		}

		public Script Rotation(float value) {
			return AddInstr(TransformInstr.Rotation(value));
		}

		public Script Alpha(float value) {
			return AddInstr(TransformInstr.Alpha(value));
		}

		public Script Color(Color value) {
			return AddInstr(TransformInstr.Color(value));
		}

		public Script Color(float r, float g, float b) {
			return Color(new Color(r, g, b));
		}

		public Script Depth(int depth) {
			return AddInstr(TransformInstr.Depth(depth));
		}

		public Script CamPosition(Vector2 value) {
			return AddInstr(CamInstr.Position(value));
		}

		public Script CamPosition(float x, float y) {
			return CamPosition(new Vector2(x, y));
		}

		public Script CamZoom(float value) {
			return AddInstr(CamInstr.Zoom(value));
		}

		public Script CamShake(float intensity, float duration) {
			return AddInstr(CamInstr.Shake(intensity, duration));
		}

		public Script CamFollow(float time = 0.2f, float maxVelocity = float.PositiveInfinity) {
			return AddInstr(CamInstr.Follow(time, maxVelocity));
		}

		/// <summary>
		/// A null callback adds nothing and returns the script unchanged.
		/// </summary>
		public Script Run(Action action) {
			return action == null ? this : AddInstr(RunInstr.MakeSimple(action));
		}

		public Script Run(Action<Entity> action) {
			return action == null ? this : AddInstr(RunInstr.MakeEntity(action));
		}

		public Script RunWaitable(Func<ICompletable> func) {
			return func == null ? this : AddInstr(RunInstr.MakeBlocking(func));
		}

		public Script RunWaitable(Func<Entity, ICompletable> func) {
			return func == null ? this : AddInstr(RunInstr.MakeEntityBlocking(func));
		}

		public Script PlayAnim(string animName, bool loop = false) {
			return AddInstr(new PlayAnimInstr(animName, loop));
		}

		public Script SetBusy(bool value) {
			return AddInstr(new SetFlagInstr(SetFlagInstr.FLAG_BUSY, value));
		}

		/// <summary>
		/// Adds the other script's instruction objects themselves, so both scripts hold the same
		/// instances.
		/// </summary>
		public Script Append(Script other) {
			foreach (Instr i in other._instr) {
				AddInstr(i);
			}
			return this;
		}

		/// <summary>
		/// Null instructions are dropped, while chaining still returns this script.
		/// </summary>
		Script AddInstr(Instr instr) {
			if (instr != null) {
				_instr.Add(instr);
			}
			return this;
		}
	}


	/// <summary>
	/// Init takes the running ScriptState; Run's default returns true without doing anything.
	/// </summary>
	public abstract class Instr {
		public virtual void Init(ScriptState state) {}
		public virtual bool Run(ScriptState state) { return true; }
	}

	class WaitInstr : Instr {
		float _time;
		ICompletable _block;
		string _message;
		bool _defer;

		public WaitInstr(float time, bool defer = false) {
			_time = time;
			_defer = defer;
		}

		public WaitInstr(ICompletable block) {
			_block = block;
		}

		public WaitInstr(string message) {
			_message = message;
		}

		/// <summary>
		/// Clears state.anim first. A message wait becomes a PendingMessage and, like an explicit
		/// block, replaces all blocking. A positive time sets the blocking time, and a negative one
		/// shortens an existing remaining time, so 2 seconds left and Wait(-0.5) leave 1.5. Time 0
		/// with no block changes nothing.
		/// </summary>
		public override void Init(ScriptState state) {
			state.anim = null;
			if(float.IsNegativeInfinity(_time) && _defer) {
				state.RestoreBlocking();
			} else {
				ICompletable c = _block;
				if (_message != null) {
					c = new PendingMessage(_message);
				}

				if (c != null) {
					state.ClearBlocking();
					state.AppendBlocking(c);
				} else if (_time > 0) {
					state.SetBlockingTime(_time);
				} else if (_time < 0 && state.blockingTimeRemaining > 0) {
					state.SetBlockingTime(state.blockingTimeRemaining + _time);
				}

				// Deferred waits are stashed after being set up; WaitAll calls RestoreBlocking
				// later.
				if (_defer) {
					state.StashBlocking();
				}
			}
		}

		public override bool Run(ScriptState state) {
			return !state.blocked;
		}

	}

	/// <summary>
	/// Replaces the state's targets with the fixed list given at build time.
	/// </summary>
	class TargetInstr : Instr {
		List<Entity> _targets;

		public TargetInstr(List<Entity> targets) {
			_targets = targets;
		}

		public override bool Run(ScriptState state) {
			state.targets.Clear();
			state.targets.AddRange(_targets);
			return true;
		}
	}
}
