/*
 * Runs a Script one instruction at a time. Each Update advances the clocks, then calls Init and
 * Run on instructions in order until one returns false. Instructions record waits on the state as
 * either a countdown or a list of ICompletable tasks, exposed through blocked. Update itself never
 * consults blocked. UpdateScriptList drives a list of states and drops finished ones, and
 * BroadcastToAllScripts forwards messages to any PendingMessage tasks. AnimState carries the
 * duration, easing and delay that later transform instructions read.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Lantevan
{
 public class ScriptState
 {
  public float time;
  public Script script;
  public int index;
  public float elapsed;
  public int instrHitCount;
  public List<Entity> targets = new List<Entity>();
  public Scene scene;
  public AnimState anim;

  private List<ICompletable> _blockingTasks;
  private float _blockingTimeRemaining;
  private List<ICompletable> _deferredBlockingTasks;
  private float _deferredBlockingEndTimestamp;
  
  /// <summary>
  /// A non-null owner becomes the first target and supplies the scene, so the scene argument is
  /// only used when owner is null.
  /// </summary>
  public ScriptState (Script script, Entity owner, Scene scene = null)
  {
   this.script = script;
   if (owner != null)
   {
    this.scene = owner.scene;
    targets.Add(owner);
   } else
   {
    this.scene = scene;
   }
  }

  static public void UpdateScriptList (List<ScriptState> scripts, float dt)
  {
   if (scripts == null) return;

   // Iterates backwards so RemoveAt(i) does not shift an unvisited entry into the current slot.
   for (int i = scripts.Count - 1; i > -1; i--)
   {
    ScriptState script = scripts[i];

    script.Update(dt);

    if (script.complete)
    {
     scripts.RemoveAt(i);
    }
   }
  }

  static public void BroadcastToAllScripts (List<ScriptState> scripts, string message)
  {
   if (scripts == null) return;

   for (int i = 0; i < scripts.Count; i++)
   {
    scripts[i].ReceivedMessage(message);
   }
  }
  
  public float blockingTimeRemaining
  {
      get
      {
          return _blockingTimeRemaining;
      }
  }

  public bool blocked
  {
   get
   {
    bool blockedByTasks = false;

    if (_blockingTasks != null && _blockingTasks.Count > 0)
    {
     int total = _blockingTasks.Count;
     int complete = 0;

     for (int i = 0; i < total; i++)
     {
      if (_blockingTasks[i].complete)
      {
       complete++;
      }
     }

     // The state stays blocked until every task reports complete; an empty or null task list never
     // blocks.
     blockedByTasks = complete < total;
    }

    return blockedByTasks || _blockingTimeRemaining > 0f;
   }
  }

  public bool complete
  {
   get
   {
    return index >= script.instrCount;
   }
  }

  public void ClearBlocking ()
  {
   _blockingTimeRemaining = 0f;
   if (_blockingTasks != null && _blockingTasks.Count > 0)
   {
    _blockingTasks.Clear();
   }
  }

  public void SetBlockingTime (float t)
  {
   ClearBlocking();
   _blockingTimeRemaining = t;
  }

  public void AppendBlocking (ICompletable blocking)
  {
   if (_blockingTasks == null)
   {
    _blockingTasks = new List<ICompletable>();
   }
   _blockingTasks.Add(blocking);
  }

  public void StashBlocking ()
  {
   if (_blockingTimeRemaining > 0f)
   {
    // Stores an absolute end time so the wait can be recomputed on restore. For example, time 3
    // with 2 remaining stores 5, and restoring at time 4 gives 1 remaining. Only a later end
    // replaces a stored one.
    float end = time + _blockingTimeRemaining;
    if (end > _deferredBlockingEndTimestamp)
    {
     _deferredBlockingEndTimestamp = end;
    }
   } else if (_blockingTasks != null)
   {
    if (_deferredBlockingTasks == null)
    {
     _deferredBlockingTasks = new List<ICompletable>();
    }
    _deferredBlockingTasks.AddRange(_blockingTasks);
   }
   ClearBlocking();
  }

  public void RestoreBlocking ()
  {
   ClearBlocking();

   if (_deferredBlockingTasks != null)
   {
    for (int i = 0; i < _deferredBlockingTasks.Count; i++)
    {
     AppendBlocking(_deferredBlockingTasks[i]);
    }
    _deferredBlockingTasks.Clear();
   }

   if (_deferredBlockingEndTimestamp > 0f)
   {
    _blockingTimeRemaining = _deferredBlockingEndTimestamp - time;
    // -1 marks that no end time is stashed, so the check above skips it next time.
    _deferredBlockingEndTimestamp = -1f;
   }
  }

  public void Update (float dt)
  {
   time += dt;
   elapsed += dt;
   // The countdown may go negative; blocked only tests whether it is above zero.
   _blockingTimeRemaining -= dt;

   while (!complete)
   {
    Instr instr = script.GetInstr(index);

    if (instr != null)
    {
     // Init runs only on an instruction's first visit, and elapsed is reset so it measures time
     // since that instruction started.
     if (instrHitCount == 0)
     {
      instr.Init(this);
      elapsed = 0f;
     }

     if (instr.Run(this))
     {
      index++;
      instrHitCount = 0;
     } else
     {
      // Counts how many Updates the same instruction has returned false, which also keeps Init
      // from running again.
      instrHitCount++;
      break;
     }
    }
   }
  }

  public void ReceivedMessage (string message)
  {
   if (_blockingTasks != null)
   {
    for (int i = 0; i < _blockingTasks.Count; i++)
    {
     PendingMessage pending = _blockingTasks[i] as PendingMessage;
     if (pending != null)
     {
      pending.Received(message);
     }
    }
   }
  }
 }

 public class AnimState
 {
  public float duration;
  public System.Func<float,float> easing;
  public float delay;

  public AnimState ()
  {
   
  }
 }
}
