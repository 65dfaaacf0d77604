/*
 * Keeps a stack of handlers to run when the application domain unloads or the process exits. One
 * static instance subscribes SingletonDomainUnload to both events in its private constructor.
 * AddHandler pushes handlers, and the unload callback invokes them; both take the same static
 * lock.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;

namespace ModuleRuntime {
  internal class ModuleUninitializer : System.Collections.Stack {
    static object lockobj = new object();
    static internal  ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
  
    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler) {
      bool lockTaken = false;
      RuntimeHelpers.PrepareConstrainedRegions();
      try {
        // The ref lockTaken flag lets the finally block release the lock only if it was actually
        // acquired.
        Monitor.Enter(lockobj, ref lockTaken);
        // Prepares the handler ahead of time so it can run in the unload callback.
        RuntimeHelpers.PrepareDelegate(handler);
        Push(handler);
      } finally {
        if (lockTaken)
          Monitor.Exit(lockobj);
      }
    }
    
    [SecuritySafeCritical]
    private ModuleUninitializer() {
      EventHandler handler = new EventHandler(SingletonDomainUnload);

      AppDomain.CurrentDomain.DomainUnload += 
        handler;
  
      AppDomain.CurrentDomain.ProcessExit += 
        handler;
      
    }
  
    [PrePrepareMethod]
    [SecurityCritical]
    private void SingletonDomainUnload(Object source, EventArgs arguments) {
      bool lockTaken = false;
      RuntimeHelpers.PrepareConstrainedRegions();
      try {
        Monitor.Enter(lockobj, ref lockTaken);
  
        // Stack enumeration starts at the top, so the last handler added runs first; the handlers
        // stay on the stack afterwards.
        foreach(EventHandler handler in this) {
    
          handler(
          source, 
          arguments
          );
        }
  
      } finally {
        if (lockTaken)
          Monitor.Exit(lockobj);
      }
    }
  }
  
  
  [Serializable]
  internal class OpenMPWithMultipleAppdomainsException : Exception {
    protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context) {

    }
    public OpenMPWithMultipleAppdomainsException() {}
  }
}
