/*
 * Defines the instructions a ScriptState runs. Every Run here returns true, so the state moves
 * straight on within the same Update. Longer effects are expressed by setting a blocking countdown
 * or appending ICompletable tasks rather than by returning false. TargetFindInstr and FilterInstr
 * shape state.targets, which most later instructions act on. AnimInstr stores an AnimState that
 * TransformInstr and CamInstr read, so their changes are animated instead of applied at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Lantevan
{
    // find the entity who should be targeted
    class TargetFindInstr : Instr
    {
        /// <summary>
        /// 0 looks up by GameObject name; any other value looks up by tag.
        /// </summary>
        private int _type;
        private string _name;

        public TargetFindInstr (int type, string name)
        {
            _type = type;
            _name = name;
        }

        static public TargetFindInstr Name(string name)
        {
            return new TargetFindInstr(0, name);
        }

        static public TargetFindInstr Tag(string tag)
        {
            return new TargetFindInstr(1, tag);
        }

        public override bool Run(ScriptState state)
        {
            // Clearing first replaces the owner the ScriptState started with. If nothing matches,
            // the list stays empty and later instructions act on no entities.
            state.targets.Clear();

            if (_type == 0)
            {
                // Only one object is taken for a name, and it becomes a target only if it has an
                // Entity component.
                GameObject obj = GameObject.Find(_name);

                if (obj != null)
                {
                    Entity entity = obj.GetComponent<Entity>();
                    if (entity != null)
                    {
                        state.targets.Add(entity);
                    }
                }
            }
            else
            {
                GameObject[] objs = GameObject.FindGameObjectsWithTag(_name);
                if (objs.Length > 0)
                {
                    foreach (var obj in objs)
                    {
                        Entity entity = obj.GetComponent<Entity>();
                        if (entity != null)
                        {
                            state.targets.Add(entity);
                        }
                    }
                }
            }

            return true;
        }
    }

    // filter entities
    class FilterInstr : Instr
    {
        private System.Func<Entity, bool> _filter;

        public FilterInstr (System.Func<Entity, bool> filter)
        {
            _filter = filter;
        }

        public override bool Run(ScriptState state)
        {
            if (_filter != null)
            {
                // Walks backwards so removals do not skip entries; targets for which the filter
                // returns false are removed. A null filter keeps every target.
                for (int i = state.targets.Count - 1; i > -1; i--)
                {
                    if (!_filter(state.targets[i]))
                    {
                        state.targets.RemoveAt(i);
                    }
                }
            }
            return true;
        }
    }

    // remove entities
    class KillInstr : Instr
    {
        public KillInstr ()
        {
            
        }

        public override bool Run(ScriptState state)
        {
            for (int i = 0; i < state.targets.Count; i++)
            {
                // Kills every current target but leaves them in state.targets.
                state.targets[i].Kill();
            }
            return true;
        }
    }

    // broadcast a message to other scripts
    class BroadcastInstr : Instr
    {
        private string _message;
        private object _data;
        private float _range;

        public BroadcastInstr (string message, object data, float range)
        {
            _message = message;
            _data = data;
            _range = range;
        }

        public override bool Run(ScriptState state)
        {
            for (int i = 0; i < state.targets.Count; i++)
            {
                // Each target broadcasts separately, so two targets send the message twice, each
                // with the same data and range.
                state.targets[i].Broadcast(_message, _data, _range);
            }
            return true;
        }
    }

    // print debug message
    class LogInstr : Instr
    {
        private string _message;

        public LogInstr (string message)
        {
            _message = message;
        }

        public override bool Run(ScriptState state)
        {
            Debug.Log(_message);
            return true;
        }
    }

    // play a sound
    public class PlaySoundInstr : Instr
    {
        private AudioClip _clip;
        private float _volume;
        private bool _loop;

        public PlaySoundInstr(AudioClip clip, float volume, bool loop)
        {
            _clip = clip;
            _volume = volume;
            _loop = loop;
        }

        public override bool Run(ScriptState state)
        {
            // Plays through the scene's audio, so the state must have a scene.
            state.scene.audio.Play(_clip, _volume, _loop, false);
            // Looping clips never block. A one-shot clip sets a countdown equal to its length,
            // such as 2.5 seconds for a 2.5 second clip, and that replaces any earlier blocking
            // tasks.
            if (!_loop)
            {
                state.SetBlockingTime(_clip.length);
            }
            return true;
        }
    }

    // load an animation
    class AnimInstr : Instr
    {
        /// <summary>
        /// Each Run assigns this same instance to state.anim, so every state that runs this
        /// instruction shares one AnimState.
        /// </summary>
        private AnimState _anim = new AnimState();

        public AnimInstr(float duration, Func<float, float> easing, float delay)
        {
            _anim.duration = duration;
            _anim.easing = easing;
            _anim.delay = delay;
        }

        public override bool Run(ScriptState state)
        {
            state.anim = _anim;
            // The countdown covers delay plus duration, for example 0.25 + 0.5 = 0.75 seconds. The
            // transforms that follow in the same Update therefore fall inside it.
            state.SetBlockingTime(_anim.duration + _anim.delay);
            return true;
        }
    }

    // remove current animation
    class EndAnimInstr : Instr
    {
        public EndAnimInstr ()
        {
            
        }

        public override bool Run(ScriptState state)
        {
            // Without this, later transforms keep using the last AnimState and stay animated.
            state.anim = null;
            return true;
        }
    }

    // run transformations on an entity
    class TransformInstr : Instr
    {
        /// <summary>
        /// Type codes 0 to 6 come from the factories below. The value packs their arguments into a
        /// Vector3, with unused components left at zero.
        /// </summary>
        private int _type;
        private Vector3 _value;

        public TransformInstr(int type, Vector3 value)
        {
            _type = type;
            _value = value;
        }

        static public TransformInstr Position(Vector2 value)
        {
            return new TransformInstr(0, value);
        }

        static public TransformInstr Scale(Vector2 value)
        {
            return new TransformInstr(1, value);
        }

        static public TransformInstr Rotation(float value)
        {
            // Rotation, Alpha and Depth keep their single argument in x.
            return new TransformInstr(2, new Vector3(value, 0));
        }

        static public TransformInstr Alpha(float value)
        {
            return new TransformInstr(3, new Vector3(value, 0));
        }

        static public TransformInstr Color(Color value)
        {
            // Only red, green and blue are stored, so case 4 rebuilds the colour with alpha 1 and
            // the source alpha is lost.
            return new TransformInstr(4, new Vector3(value.r, value.g, value.b));
        }

        static public TransformInstr Depth(int value)
        {
            return new TransformInstr(5, new Vector3(value, 0));
        }

        static public TransformInstr Move(Vector2 value)
        {
            return new TransformInstr(6, value);
        }

        public override bool Run(ScriptState state)
        {
            // With no AnimState or a zero duration, delay is 0 and easing is null, so setters get
            // an immediate change. A non-zero duration guarantees anim is non-null for the two
            // reads below.
            float duration = state.anim != null ? state.anim.duration : 0f;
            float delay = duration != 0f ? state.anim.delay : 0f;
            System.Func<float,float> easing = duration != 0f ? state.anim.easing : null;

            for (int i = 0; i < state.targets.Count; i++)
            {
                Entity entity = state.targets[i];

                switch (_type)
                {
                    case 0:
                        entity.SetPosition(_value, duration, easing, delay);
                        break;
                    case 1:
                        entity.SetScale(_value, duration, easing, delay);
                        break;
                    case 2:
                        entity.SetRotation(_value.x, duration, easing, delay);
                        break;
                    case 3:
                        entity.SetAlpha(_value.x, duration, easing, delay);
                        break;
                    case 4:
                        entity.SetColor(new Color(_value.x, _value.y, _value.z), duration, easing, delay);
                        break;
                    case 5:
                        // Depth is set directly and never animated, whatever AnimState is loaded.
                        entity.depth = (int)_value.x;
                        break;
                    case 6:
                        entity.Move(_value, duration, easing, delay);
                        break;
                }
            }
            return true;
        }
    }

    // run cam transformations
    class CamInstr : Instr
    {
        private int _type;
        private Vector2 _value;

        public CamInstr(int type, Vector2 value)
        {
            _type = type;
            _value = value;
        }

        static public CamInstr Position(Vector2 value)
        {
            return new CamInstr(0, value);
        }

        static public CamInstr Zoom(float value)
        {
            return new CamInstr(1, new Vector2(value, 0));
        }

        static public CamInstr Shake(float intensity, float duration)
        {
            return new CamInstr(2, new Vector2(intensity, duration));
        }

        static public CamInstr Follow(float time, float maxVelocity)
        {
            return new CamInstr(3, new Vector2(time, maxVelocity));
        }

        public override bool Run(ScriptState state)
        {
            // With no scene or no camera the instruction does nothing but still lets the script
            // continue.
            Camera2D cam = state.scene != null ? state.scene.camera2d : null;
            if (cam != null)
            {
                // Shake and follow return before the AnimState is read, so a loaded animation does
                // not affect them.
                if (_type == 2)
                {
                    cam.Shake(_value.x, _value.y);
                    return true;
                }

                if (_type == 3)
                {
                    if (state.targets.Count > 0)
                    {
                        // Only the first target is followed. With no targets the camera's follow
                        // setting is left unchanged.
                        cam.SetFollowTarget(state.targets[0].transform, _value.x, _value.y);
                    }
                    return true;
                }

                // The same AnimState rules as TransformInstr apply to camera position and zoom.
                float duration = state.anim != null ? state.anim.duration : 0f;
                float delay = duration != 0f ? state.anim.delay : 0f;
                System.Func<float,float> easing = duration != 0f ? state.anim.easing : null;

                switch (_type)
                {
                    case 0:
                        cam.SetPosition(_value, duration, easing, delay);
                        break;
                    case 1:
                        cam.SetZoom(_value.x, duration, easing, delay);
                        break;
                }
            }
            return true;
        }
    }

    // run generic and custom functions
    class RunInstr : Instr
    {
        /// <summary>
        /// The factories set exactly one of these. Run checks them in order: simple action, simple
        /// blocking, then the per-target delegates.
        /// </summary>
        private System.Action _simpleAction;
        private System.Action<Entity> _entityAction;
        private System.Func<ICompletable> _simpleBlocking;
        private System.Func<Entity, ICompletable> _entityBlocking;

        public RunInstr ()
        {
            
        }

        static public RunInstr MakeSimple(System.Action action)
        {
            return Make(action, null, null, null);
        }

        static public RunInstr MakeEntity(System.Action<Entity> action)
        {
            return Make(null, action, null, null);
        }

        static public RunInstr MakeBlocking(System.Func<ICompletable> func)
        {
            return Make(null, null, func, null);
        }

        static public RunInstr MakeEntityBlocking(System.Func<Entity, ICompletable> func)
        {
            return Make(null, null, null, func);
        }

        static private RunInstr Make(System.Action simpleAction = null, 
            System.Action<Entity> entityAction = null, 
            System.Func<ICompletable> simpleBlocking = null,
            System.Func<Entity, ICompletable> entityBlocking = null)
        {
            RunInstr instr = new RunInstr();
            instr._simpleAction = simpleAction;
            instr._entityAction = entityAction;
            instr._simpleBlocking = simpleBlocking;
            instr._entityBlocking = entityBlocking;
            return instr;
        }

        public override bool Run(ScriptState state)
        {
            if (_simpleAction != null )
            {
                _simpleAction();
            } else if (_simpleBlocking != null)
            {
                // Any earlier countdown or tasks are replaced by the single returned task.
                state.ClearBlocking();
                state.AppendBlocking(_simpleBlocking());
            } else
            {
                for (int i = 0; i < state.targets.Count; i++)
                {
                    if (_entityAction != null)
                    {
                        _entityAction(state.targets[i]);
                    } else if (_entityBlocking != null)
                    {
                        // Blocking is cleared only before the first target, so tasks from all
                        // targets accumulate. For example, three targets give three tasks, all of
                        // which must complete.
                        if (i == 0)
                        {
                            state.ClearBlocking();
                        }

                        state.AppendBlocking(_entityBlocking(state.targets[i]));
                    }
                }
            }

            return true;
        }
    }

    // playing an animation clip
    class PlayAnimInstr: Instr
    {
        private string _animName;
        private bool _loop;

        public PlayAnimInstr (string name, bool loop)
        {
            _animName = name;
            _loop = loop;
        }

        public override bool Run(ScriptState state)
        {
            // Blocks for the longest target animation. Durations of 1.2 and 0.8 block for 1.2;
            // with no targets the wait is 0, which clears earlier blocking. A looped animation
            // still blocks for one duration.
            float maxDuration = 0f;

            for (int i = 0; i < state.targets.Count; i++)
            {
                var duration = state.targets[i].GetAnimDuration(_animName);
                if (duration > maxDuration)
                {
                    maxDuration = duration;
                }
                state.targets[i].PlayAnim(_animName, _loop, null);
            }
            state.SetBlockingTime(maxDuration);

            return true;
        }
    }

    // set an entity flag
    class SetFlagInstr : Instr
    {
        /// <summary>
        /// The only flag handled; any other flag value leaves the targets untouched.
        /// </summary>
        public const int FLAG_BUSY = 0;

        private int _flag;
        private bool _value;

        public SetFlagInstr(int flag, bool value)
        {
            _flag = flag;
            _value = value;
        }

        public override bool Run(ScriptState state)
        {
            for (int i = 0; i < state.targets.Count; i++)
            {
                switch (_flag)
                {
                    case SetFlagInstr.FLAG_BUSY:
                        state.targets[i].busy = _value;
                        break;
                }
            }

            return true;
        }
    }
}
